/*
 * Turns each raw action-message string raised on the shared EventManager into EventData and
 * re-raises it on the typed event that matches its action. The listener is added in Start and
 * removed in OnDestroy, so this component handles only messages raised while it is alive and
 * started. Each message is JSON-deserialized, wrapped in EventData, logged unless it is a ping,
 * and then sent to exactly one event by its action string. A ping is dropped, and any action
 * without a case is logged as uncaught.
 */
using UnityEngine;

namespace DorreRel {
    public class EventActionManager : MonoBehaviour {
        private void Start() {
            addListeners();
        }

        private void addListeners() {
            EventManager.instance.eventActionMessage.AddListener(onEventActionMessage);
        }

        private void OnDestroy() {
            EventManager.instance.eventActionMessage.RemoveListener(onEventActionMessage);
        }

        // 'message' is a string envelope containing action string plus object data, use Parser class to extract
        private void onEventActionMessage(string actionMessage) {
            // If deserialization yields null, EventData leaves action null; that message is then
            // logged and reaches the default branch, because a switch on a null string matches no
            // case label.
            var msg = new EventData(Json.Deserialize(actionMessage));
            // Ping is the only action not logged here, so frequent pings add no log lines.
            if (msg.action != "ping") {
                Debug.Log("[EventActionManager] onEventActionMessage: " + actionMessage);
            }
            switch (msg.action) {
                // Ping gets its own case so that it does not fall into default and get logged as
                // uncaught.
                case "ping":
                    break;

                // block user
                case "block":
                    EventManager.instance.eventBlock.Invoke(msg);
                    break;

                // new chat text
                case "chat":
                    EventManager.instance.eventChat.Invoke(msg);
                    break;

                case "game":
                    EventManager.instance.eventGame.Invoke(msg);
                    break;

                // friend invite
                case "invite":
                    EventManager.instance.eventInvite.Invoke(msg);
                    break;

                // user joined
                case "join":
                    EventManager.instance.eventJoin.Invoke(msg);
                    break;

                // peer disconnected
                case "leave":
                    EventManager.instance.eventLeave.Invoke(msg);
                    break;

                case "message":
                    EventManager.instance.eventMessage.Invoke(msg);
                    break;

                case "playerState":
                    EventManager.instance.eventPlayerState.Invoke(msg);
                    break;

                // user is disconnecting
                case "quit":
                    EventManager.instance.eventQuitApp.Invoke(msg);
                    break;

                case "status":
                    EventManager.instance.eventStatus.Invoke(msg);
                    break;

                // Unknown actions, including an empty action left by a missing "action" key, end
                // here and raise no event.
                default:
                    Debug.Log("[EventActionManager] uncaught event: " + actionMessage);
                    break;
            }
        }
    }
}
