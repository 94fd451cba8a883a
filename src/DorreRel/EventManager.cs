/*
 * Provides one process-wide set of UnityEvent channels, created lazily on the first read of
 * instance and kept in a static field for the rest of the run. Publishers such as
 * EventActionManager invoke a channel, and components such as FriendCell add a listener in Start
 * and remove it in OnDestroy. Each field is created as the matching concrete subclass declared at
 * the end of this file. The channels carry a bool, a raw string or an EventData payload.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DorreRel {
    public class EventManager {
        // isFirst is true if it's the first selfie stream
        public UnityEvent<bool> eventReorderSelfieStreams = new EventReorderSelfieStreams();

        // raw string from event message
        public UnityEvent<string> eventActionMessage = new EventActionMessage();

        // a user has blocked another user
        public UnityEvent<EventData> eventBlock = new EventBlock();

        // the chat event message
        public UnityEvent<EventData> eventChat = new EventChat();

        /// <summary>
        /// Raised by EventActionManager for the action "game", with the whole parsed EventData.
        /// </summary>
        public UnityEvent<EventData> eventGame = new EventGame();

        // someone has invited this user to their room or party
        public UnityEvent<EventData> eventInvite = new EventInvite();

        // a user has joined
        public UnityEvent<EventData> eventJoin = new EventJoin();

        // a user has left the channel
        public UnityEvent<EventData> eventLeave = new EventLeave();

        /// <summary>
        /// Raised by EventActionManager for the action "message".
        /// </summary>
        public UnityEvent<EventData> eventMessage = new EventMessage();

        /// <summary>
        /// Raised by EventActionManager for the action "playerState".
        /// </summary>
        public UnityEvent<EventData> eventPlayerState = new EventPlayerState();

        // a user is disconnecting
        public UnityEvent<EventData> eventQuitApp = new EventQuitApp();

        // online/offline
        public UnityEvent<EventData> eventStatus = new EventStatus();

        /// <summary>
        /// Carries a plain string rather than EventData, unlike the channels raised by
        /// EventActionManager.
        /// </summary>
        public UnityEvent<string> eventSortFriendsList = new EventSortFriendsList();
        public UnityEvent<bool> eventLoadedFriendList = new EventLoadedFriendList();
        /// <summary>
        /// The string is a userId; FriendCell destroys its row when that id matches the friend it
        /// shows.
        /// </summary>
        public UnityEvent<string> eventRemoveFriend = new EventRemoveFriend();
        public UnityEvent<EventData> eventSetGameState = new EventSetGameState();
        public UnityEvent<EventData> eventUserLeft = new EventUserLeft();
        
        // Ping
        public UnityEvent<bool> eventPing = new EventPing();
        public UnityEvent<string> eventDeepLink = new EventDeepLink();

        /// <summary>
        /// Because EventManager is not a MonoBehaviour, this instance and its listener lists are
        /// not tied to any scene and stay after a scene change.
        /// </summary>
        private static EventManager _instance = null;
        public static EventManager instance {
            get {
                // The first read of instance creates the object, and every later read returns that
                // same object.
                if (_instance == null) {
                    _instance = new EventManager();
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// One concrete subclass for each channel field above, each with no members of its own,
    /// matching the field type it is assigned to.
    /// </summary>
    public class EventReorderSelfieStreams : UnityEvent<bool> { }
    public class EventActionMessage : UnityEvent<string> { }
    public class EventBlock : UnityEvent<EventData> { }
    public class EventChat : UnityEvent<EventData> { }
    public class EventGame : UnityEvent<EventData> { }
    public class EventInvite : UnityEvent<EventData> { }
    public class EventJoin : UnityEvent<EventData> { }
    public class EventLeave : UnityEvent<EventData> { }
    public class EventMessage : UnityEvent<EventData> { }
    public class EventPlayerState : UnityEvent<EventData> { }
    public class EventStatus : UnityEvent<EventData> { }
    public class EventSortFriendsList : UnityEvent<string> { }
    public class EventLoadedFriendList : UnityEvent<bool> { }
    public class EventQuitApp : UnityEvent<EventData> { }
    public class EventRemoveFriend : UnityEvent<string> { }
    public class EventSetGameState : UnityEvent<EventData> { }
    public class EventUserLeft : UnityEvent<EventData> { }
    public class EventPing : UnityEvent<bool> { }
    public class EventDeepLink : UnityEvent<string> { }
}
