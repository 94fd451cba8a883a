/*
 * Sends named events with key/value payloads to both Unity Analytics and Amplitude through one
 * gate, sendEvent, which drops every event when analytics is off or debug mode is on. The helper
 * methods build small payload dictionaries and pass them through that gate, while setUserProperty
 * applies the same check itself. initAmplitude sets up the shared Amplitude instance with
 * Config.AMPLITUDE_ID and turns on its logging.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
namespace DorreRel
{
    public class AnalyticsManager
    {
        public static void initAmplitude() {
            Amplitude amplitude = Amplitude.Instance;
            amplitude.logging = true;
            amplitude.init(Config.AMPLITUDE_ID);
            Debug.Log("init Amplitude");
        }

        public static void sendEvent(string eventName, Dictionary<string,object> eventData) {
            // Both flags are read on every call, so changing Config.IS_ANALYTICS or
            // Config.IS_DEBUG at runtime affects the next event.
            if (!Config.IS_ANALYTICS || Config.IS_DEBUG) {
                return;
            }
            Analytics.CustomEvent(eventName, eventData);

            Amplitude.Instance.logEvent(eventName, eventData);

            Debug.Log("AnalyticsManager sendEvent: " + eventName + " " + eventData);
        }

        public static void sendGameSession(string game, int sessionTime) {
            Dictionary<string,object> eventData = new Dictionary<string, object>{
                {"game", game},
                {"sessionTime", sessionTime},
            };
            sendEvent("gameSession", eventData);
        }

        public static void sendAppSession(int sessionTime) {
            Dictionary<string, object> eventData = new Dictionary<string, object>{
                {"sessionTime", sessionTime}
            };
            sendEvent("appSession", eventData);
        }

        /// <summary>
        /// The event name is "tap_" plus buttonName, so tapButton("invite_contact") sends
        /// "tap_invite_contact" with only userId. A non-empty buttonState adds a "state" key.
        /// Globals.user must be set, since its userId is read here.
        /// </summary>
        public static void tapButton(string buttonName, string buttonState = "") {
            Dictionary<string, object> eventData = new Dictionary<string, object>{
                {"userId", Globals.user.userId}
            };
            if (buttonState != "") {
                eventData.Add("state", buttonState);
            }
            sendEvent("tap_" + buttonName, eventData);
        }

        /// <summary>
        /// This goes only to Amplitude, not Unity Analytics, under the same analytics/debug check
        /// as sendEvent.
        /// </summary>
        public static void setUserProperty(string propertyName, string propertyValue) {
            if (!Config.IS_ANALYTICS || Config.IS_DEBUG) {
                return;
            }
            Amplitude.Instance.setUserProperty(propertyName, propertyValue);

        }
    }
}
