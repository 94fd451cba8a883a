/*
 * Toggles the local microphone between on and off. Each toggle plays the matching microphone
 * animation, mutes or unmutes through the DorreRelRoom on the same GameObject, and broadcasts a
 * "playerState" network event with the new state. Incoming playerState events from other users
 * show or hide the "micMuted" icon beside that user's host surface. The room component is fetched
 * in Awake, while the static instance and the event listener are set up in Start and the listener
 * is removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel
{
    public class AudioController : MonoBehaviour
    {
        public enum UIState {micOn, micOff};
        public static AudioController instance;
        public Animator microphone;
        private DorreRelRoom _dorreRelRoom;
        /// <summary>
        /// Tracks whether the local mic is muted; onTapMic reads it to choose the opposite state,
        /// and setUIState and setMic keep it in step.
        /// </summary>
        private bool _muteAudio = false;
        /// <summary>
        /// Fetched in Awake so the room reference is set before Start registers the listener that
        /// uses it.
        /// </summary>
        private void Awake() {
            _dorreRelRoom = GetComponent<DorreRelRoom>();
        }
        void Start() {
            instance = this;
            addListeners();
        }
        private void addListeners() {
            EventManager.instance.eventPlayerState.AddListener(onEventPlayerState);
        }
        /// <summary>
        /// Unsubscribes the handler registered in Start so the event no longer calls into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy() {
            EventManager.instance.eventPlayerState.RemoveListener(onEventPlayerState);
        }
        public void onEventPlayerState(EventData eventData) {
            Debug.Log("[AudioController] onEventPlayerState: " + eventData.stringify());
            
            object data = eventData.data;
            string state = Parser.getString(data, "state", "");
            string uid = Parser.getString(data, "uid", "");

            // The handler does nothing unless at least two host surfaces exist.
            if (_dorreRelRoom.hostSurfaces.Count <= 1) {
                return;
            }
            
            switch (state) {
                case "muteMic":
                    // Events about the local uid are skipped, and the icon changes only when
                    // Config.REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE is set; the icon is a child
                    // named "micMuted" under the surface's parent.
                    if (uid != _dorreRelRoom.selfuid && Config.REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE) {
                        _dorreRelRoom.hostSurfaces[uid].transform.parent.transform.Find("micMuted").gameObject.SetActive(true);
                    }
                break;
                case "enableMic":
                    if (uid != _dorreRelRoom.selfuid && Config.REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE) {
                        _dorreRelRoom.hostSurfaces[uid].transform.parent.transform.Find("micMuted").gameObject.SetActive(false);
                    }
                break;
            }
        }
        
        /// <summary>
        /// Builds the payload that onEventPlayerState reads on other clients, where "state" and
        /// "uid" drive the icon and userId and channelId travel alongside.
        /// </summary>
        private void sendEventMicMuted() {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("state", "muteMic");
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("playerState", data);
            Debug.Log("DorreRelRoom sendEventUserJoined");
        }
        
        private void sendEventMicEnabled() {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("state", "enableMic");
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("playerState", data);
            Debug.Log("DorreRelRoom sendEventUserJoined");
        }
        /// <summary>
        /// Hides the muted icon for every surface except the local user's, without changing
        /// _muteAudio or sending any event.
        /// </summary>
        public void disableAllMicIcons() {
            foreach (KeyValuePair<string, GameObject> entry in _dorreRelRoom.hostSurfaces) {
                if (entry.Key != _dorreRelRoom.selfuid) {
                    _dorreRelRoom.hostSurfaces[entry.Key].transform.parent.Find("micMuted").gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// When Config.IS_MUTE_MIC is set, a tap always forces the mic off with no haptic;
        /// otherwise it gives a light haptic and flips the state, so _muteAudio true leads to
        /// micOn.
        /// </summary>
        public void onTapMic() {
            if (Config.IS_MUTE_MIC) {
                setUIState(UIState.micOff);
                return;
            }
            
            TapticManager.Impact(ImpactFeedback.Light);
            
            if (_muteAudio) {
                setUIState(UIState.micOn);
            } else {
                setUIState(UIState.micOff);
            }
        }
        
        /// <summary>
        /// On sign-out the mic is unmuted and the on animation plays without any playerState event
        /// being sent; otherwise the call goes through setUIState, which broadcasts.
        /// </summary>
        public void setMic(bool isEnable, bool isSignout = false) {
            if (isSignout) {
                microphone.Play("microphone_audio_on", -1, 0f);
                _dorreRelRoom.MuteMicrophone(false);
                _muteAudio = false;
                return;
            }
            
            if (isEnable) {
                setUIState(UIState.micOn);
            } else {
                setUIState(UIState.micOff);
            }
        }
        
        /// <summary>
        /// Each branch updates the animation, the room's mute call and _muteAudio together before
        /// notifying other clients.
        /// </summary>
        private void setUIState(UIState state) {
            switch(state) {
                case UIState.micOn:
                    microphone.Play("microphone_audio_on", -1, 0f);
                    _dorreRelRoom.MuteMicrophone(false);
                    _muteAudio = false;
                    
                    sendEventMicEnabled();
                    break;
                case UIState.micOff:
                    microphone.Play("microphone_audio_off", -1, 0f);
                    _dorreRelRoom.MuteMicrophone(true);
                    _muteAudio = true;
                    
                    sendEventMicMuted();
                    break;
            }
        }
    }
}
