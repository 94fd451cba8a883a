/*
 * Applies app-wide runtime settings at start and runs three on/off toggles for notifications,
 * sounds and invites, each swapping a bar sprite and animating a knob. checkSavedSettings syncs
 * the notifications toggle with Settings.getIsPushInit; the taps change only the on-screen state
 * and these fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class UISettingsController : MonoBehaviour
    {

        public static UISettingsController instance;

        public Image notificationsBar;
        public Image soundsBar;
        public Image invitesBar;
        public Animator notificationsToggle;
        public Animator soundsToggle;
        public Animator invitesToggle;

        public Sprite settingsOn;
        public Sprite settingsOff;
        
        /// <summary>
        /// Serialized, so the inspector value holds until checkSavedSettings overwrites it.
        /// </summary>
        [SerializeField] private bool _notificationsOn;
        /// <summary>
        /// Sound and invite states start on and are kept only in these fields in this class.
        /// </summary>
        private bool _soundOn = true;
        private bool _invitesOn = true;
        
        private void Start()
        {
            instance = this;
            
            //Set Game Settings
            Application.runInBackground = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep; //prevents iPad screen from turning off automatically
            Physics.autoSimulation = false; //add this if your physics is not being called properly
            QualitySettings.vSyncCount = 0; //Turn off VSync
            // With vSyncCount at 0, the 30 fps target is applied instead of the display's refresh
            // rate.
            Application.targetFrameRate = 30;
        }


        //Every time user enters the settings page, this function gets triggered
        //It checks whether the app has permission to push notifications and sets the user interface accordingly
        public void checkSavedSettings()
        {
            if (Settings.getIsPushInit()==true) //Notificiations are on
            {
                notificationsBar.sprite = settingsOn;
                // The knob is placed directly, at x 180 for on and 140 for off, with no animation.
                notificationsToggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(180, 0);
                _notificationsOn = true;
                Debug.Log("NOTIFICATIONS TRUE");
            }
            else //Notifications are off
            {
                notificationsBar.sprite = settingsOff;
                notificationsToggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(140, 0);
                _notificationsOn = false;
                Debug.Log("NOTIFICATIONS FALSE");
            }

        }
        
        public void onTapNotifications()
        {

			// The animator is enabled again here because disableNotificationsAnimator can switch
			// it off.
			notificationsToggle.enabled = true;
			// Flips only the screen and the field; no setting is written here.
			if (_notificationsOn == true){
                notificationsBar.sprite = settingsOff;
                notificationsToggle.GetComponent<Animator>().Play("toggle_off", -1, 0f);
				_notificationsOn = false;
			} else {
                notificationsBar.sprite = settingsOn;
				notificationsToggle.GetComponent<Animator>().Play("toggle_on", -1, 0f);
				_notificationsOn = true;
			}
			
		}

        public void disableNotificationsAnimator()
        {
            // A disabled animator leaves the knob where checkSavedSettings places it.
            notificationsToggle.enabled = false;
        }

        public void OnTapSounds()
        {
            // Same toggle pattern as notifications, without re-enabling the animator first.
            if (_soundOn == true)
            {
                soundsBar.sprite = settingsOff;
                soundsToggle.GetComponent<Animator>().Play("toggle_off", -1, 0f);
                _soundOn = false;
            }
            else
            {
                soundsBar.sprite = settingsOn;
                soundsToggle.GetComponent<Animator>().Play("toggle_on", -1, 0f);
                _soundOn = true;
            }

        }
        

        public void OnTapInvites()
        {
            // Same as OnTapSounds, for the invites toggle.
            if (_invitesOn == true)
            {
                invitesBar.sprite = settingsOff;
                invitesToggle.GetComponent<Animator>().Play("toggle_off", -1, 0f);
                _invitesOn = false;
            }
            else
            {
                invitesBar.sprite = settingsOn;
                invitesToggle.GetComponent<Animator>().Play("toggle_on", -1, 0f);
                _invitesOn = true;
            }
        }
    }
}
