/*
 * Lists audio input and output devices from the Awrtc native factory in microphone and speaker
 * dropdowns, and applies a chosen device by rebuilding the conference call. Only the dropdown pair
 * matching the user's role, dungeon master or player, is filled. The device arrays keep the order
 * shown, so a dropdown index selects a device directly. A device change or echo reset runs
 * resettingVirtualRoom, which saves player transforms, resets the call, selects the device and
 * rejoins the room code held by DndNetworkController. Toggles set the echo cancellation and
 * hide-mic flags, and the hide-mic state is broadcast through DndNetworkController.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Byn.Awrtc.Native;
using Byn.Awrtc.Unity;
using Byn.Awrtc;

namespace TeltaBex
{
    public class UIDndAudioController : MonoBehaviour
    {
        public static UIDndAudioController instance;
        public GameObject micMutedIsolated;
        public Toggle dmEchoCancellationToggle, playerEchoCancellationToggle;
        public Toggle showMicToggle;
        public bool isEchoCancellation;
        public bool ishideMic;

        [Header("Mic and Speaker")]
        public TMP_Dropdown playerMicDropdown;
        public TMP_Dropdown playerSpeakerDropdown;
        public TMP_Dropdown dmMicDropdown; 
        public TMP_Dropdown dmSpeakerDropdown;

        bool _validFile, _validTitle;
        string _filePath;

        /// <summary>
        /// Filled by refreshMicAndSpeaker. They must be filled before a dropdown change is handled,
        /// since GetSelectedDevice indexes straight into these arrays.
        /// </summary>
        MediaDevice[] micDevices;
        MediaDevice[] speakerDevices;
        void Start()
        {
            instance = this;
        }
        /// <summary>
        /// Unlike the creature version, this shows the title and name fields of both upload window
        /// copies and sets the media type to "music" before showing the window.
        /// </summary>
        public void showUploadCustomAudioWindow()
        {
            UploadManager.instance.customMediaTitleInputField.transform.parent.gameObject.SetActive(true);
            UploadManager.instance.customMediaTitleInputFieldToolbar.transform.parent.gameObject.SetActive(true);
            UploadManager.instance.customMediaNameText.transform.parent.gameObject.SetActive(true);
            UploadManager.instance.customMediaNameTextToolbar.transform.parent.gameObject.SetActive(true);
            UploadManager.instance.uploadCustomMediaTitleText.text = "custom music";
            UploadManager.instance.uploadCustomMediaTitleTextToolbar.text = "custom music";
            UploadManager.instance.setMediaType("music");
            UploadManager.instance.showUploadCustomMediaWindow(true);
        }

        public void refreshMicAndSpeaker()
        {
            RefreshMicDropdown();
            RefreshSpeakerDropdown();
        }

        /// <summary>
        /// The flag follows the toggle directly: when the toggle is on, ishideMic is true. The new
        /// state is sent at once through DndNetworkController.
        /// </summary>
        public void onToggleShowMic()
        {
            if (showMicToggle.isOn)
            {
                ishideMic = true;
            }
            else
            {
                ishideMic = false;
            }

            DndNetworkController.instance.sendEventMicStatus();
        }

        /// <summary>
        /// Without a native factory, both mic dropdowns get an "unavailable" option and are
        /// disabled. Otherwise both are cleared but only the current role's dropdown is refilled,
        /// so the other one stays empty.
        /// </summary>
        void RefreshMicDropdown()
        {
            var factory = UnityCallFactory.Instance.InternalFactory as NativeAwrtcFactory;
            if (factory == null)
            {
                SetInactive(dmMicDropdown);
                SetInactive(playerMicDropdown);
                return;
            }

            micDevices = factory.GetAudioInputDevices();
            dmMicDropdown.ClearOptions();
            playerMicDropdown.ClearOptions();

            if (micDevices.Length > 0)
            {
                var options = micDevices.Select(x => x.Name).ToArray();
                if (UIDndGameController.instance.isDungeonMaster)
                {
                    dmMicDropdown.AddOptions(new List<string>(options));
                    dmMicDropdown.interactable = true;
                }
                else
                {
                    playerMicDropdown.AddOptions(new List<string>(options));
                    playerMicDropdown.interactable = true;
                }

            }
            else
            {
                SetInactive(dmMicDropdown);
                SetInactive(playerMicDropdown);
            }
        }

        /// <summary>
        /// Mirrors RefreshMicDropdown for output devices, filling speakerDevices and the speaker
        /// dropdown of the current role.
        /// </summary>
        void RefreshSpeakerDropdown()
        {
            var factory = UnityCallFactory.Instance.InternalFactory as NativeAwrtcFactory;
            if (factory == null)
            {
                SetInactive(dmSpeakerDropdown);
                SetInactive(playerSpeakerDropdown);
                return;
            }

            speakerDevices = factory.GetAudioOutputDevices();
            dmSpeakerDropdown.ClearOptions();
            playerSpeakerDropdown.ClearOptions();

            if (speakerDevices.Length > 0)
            {
                var options = speakerDevices.Select(x => x.Name).ToArray();

                if (UIDndGameController.instance.isDungeonMaster)
                {
                    dmSpeakerDropdown.AddOptions(new List<string>(options));
                    dmSpeakerDropdown.interactable = true;
                }
                else
                {
                    playerSpeakerDropdown.AddOptions(new List<string>(options));
                    playerSpeakerDropdown.interactable = true;
                }
            }
            else
            {
                SetInactive(dmSpeakerDropdown);
                SetInactive(playerSpeakerDropdown);
            }
        }

        /// <summary>
        /// Reads the toggle that belongs to the current role, then asks VirtualConferenceCall to
        /// save player transforms with true, whereas the device reset passes false.
        /// </summary>
        public void onEchoCancellationToggle()
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (dmEchoCancellationToggle.isOn)
                {
                    isEchoCancellation = true;
                }
                else
                {
                    isEchoCancellation = false;
                }
            }
            else
            {
                if (playerEchoCancellationToggle.isOn)
                {
                    isEchoCancellation = true;
                }
                else
                {
                    isEchoCancellation = false;
                }
            }
            savePlayerTransforms();
        }

        void savePlayerTransforms()
        {
            VirtualConferenceCall.instance.savingPlayerTransforms(true);
        }
        /// <summary>
        /// Applies the call properties, then rebuilds the call without touching devices. Because
        /// isAdjustMic is false, setDevice is skipped and the isMic value has no effect.
        /// </summary>
        public void resetAfterEchoToggle()
        {
            VirtualConferenceCall.instance.setCallProperties();
            StartCoroutine(resettingVirtualRoom(false, false));
        }
        public void onMicDropdownChange()
        {
            StartCoroutine(resettingVirtualRoom(true));
        }

        public void onSpeakerDropdownChange()
        {
            StartCoroutine(resettingVirtualRoom(false));
        }

        /// <summary>
        /// Each step is separated by an end-of-frame wait, so saving, ResetCall, device selection
        /// and joinRoom run in successive frames. The device is therefore picked after the reset
        /// and before the room is joined again.
        /// </summary>
        IEnumerator resettingVirtualRoom(bool isMic, bool isAdjustMic = true)
        {
            VirtualConferenceCall.instance.savingPlayerTransforms(false);
            yield return new WaitForEndOfFrame();

            VirtualConferenceCall.instance.ResetCall();
            yield return new WaitForEndOfFrame();

            if (isAdjustMic)
            {
                setDevice(isMic);
            }
            yield return new WaitForEndOfFrame();

            VirtualConferenceCall.instance.joinRoom(DndNetworkController.instance.roomCode, false);
        }

        /// <summary>
        /// Reads the dropdown for the current role and device kind. A null device, such as one from
        /// an out-of-range index, leaves the current device unchanged.
        /// </summary>
        void setDevice(bool isMic)
        {
            Debug.Log("setDevice isMic: "+ isMic.ToString());
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (isMic)
                {
                    MediaDevice device = GetSelectedDevice(dmMicDropdown, isMic);
                    Debug.Log("device : " + (device != null ? device.Name : null));
                    if (device != null)
                    {
                        settingInternalDevice(device, isMic);
                    }
                    else
                    {
                        Debug.Log("setDevice is null");
                    }
                }
                else
                {
                    MediaDevice device = GetSelectedDevice(dmSpeakerDropdown, isMic);
                    if (device != null)
                    {
                        settingInternalDevice(device, isMic);
                    }
                }
            }
            else
            {
                if (isMic)
                {
                    MediaDevice device = GetSelectedDevice(playerMicDropdown, isMic);
                    if (device != null)
                    {
                        settingInternalDevice(device, isMic);
                    }
                }
                else
                {
                    MediaDevice device = GetSelectedDevice(playerSpeakerDropdown, isMic);
                    if (device != null)
                    {
                        settingInternalDevice(device, isMic);
                    }
                }
            }
        }

        void settingInternalDevice(MediaDevice device, bool isMic)
        {
            Debug.Log("settingInternalDevice");
            if (device != null)
            {
                if (SetDeviceInternal(device.Id, isMic) == false)
                {
                    Debug.LogWarning("Failed to change video device to " + device + ". Call active? Devices changed? Try refresh");
                }
                Debug.Log("Changed default device to " + device);
            }
        }

        /// <summary>
        /// The dropdown index maps straight onto the device array. When no devices were found, the
        /// dropdown holds only "unavailable" at index 0 and the array is empty, so the check 0
        /// &gt;= 0 makes this return null.
        /// </summary>
        MediaDevice GetSelectedDevice(TMP_Dropdown dropdownIn, bool isMic)
        {
            if (isMic)
            {
                int selectedIndex = dropdownIn.value;
                if (selectedIndex < 0 || selectedIndex >= micDevices.Length)
                    return null;
                return micDevices[selectedIndex];
            }
            else
            {
                int selectedIndex = dropdownIn.value;
                if (selectedIndex < 0 || selectedIndex >= speakerDevices.Length)
                    return null;
                return speakerDevices[selectedIndex];
            }
        }

        /// <summary>
        /// Returns false and marks the matching dropdown pair unavailable when the factory is not
        /// the native one. Otherwise it returns the factory's result for selecting the device id.
        /// </summary>
        bool SetDeviceInternal(string id, bool isMic)
        {
            NativeAwrtcFactory factory = UnityCallFactory.Instance.InternalFactory as NativeAwrtcFactory;
            if (factory == null)
            {
                if (isMic)
                {
                    SetInactive(dmMicDropdown);
                    SetInactive(playerMicDropdown);
                }
                else
                {
                    SetInactive(dmSpeakerDropdown);
                    SetInactive(playerSpeakerDropdown);
                }
                return false;
            }

            if (isMic)
            {
                return factory.SelectAudioInputDevice(id);
            }
            else
            {
                return factory.SelectAudioOutputDevice(id);
            }
        }

        /// <summary>
        /// Adds a single "unavailable" entry and disables the dropdown so that no device can be
        /// chosen from it.
        /// </summary>
        void SetInactive(TMP_Dropdown dropdownIn)
        {
            dropdownIn.AddOptions(new List<string>(new[] { "unavailable" }));
            dropdownIn.interactable = false;
        }

        /// <summary>
        /// Opens an external audio help page in the system browser.
        /// </summary>
        public void onTapGoToTeltaBexAudioInstructions()
        {
            Application.OpenURL("https://tabletop-app.example/audio/");
        }

        public void onTapGoToTeltaBexWindowsAudioInstructions()
        {
            Application.OpenURL("https://tabletop-app.example/windows-audio");
        }
    }
}
