/*
 * Drives the startup and login screens. Start restores any stored session and enters setUIState at
 * CheckVersion, which compares the local build number with a server config value and either shows
 * the update warning or moves on to Start, where a stored user is reloaded and the flow ends in
 * Auth or Authenticated. Sign-up and sign-in taps read the TMP fields, call AuthenticationManager
 * and continue in its success or error callbacks. Entering Authenticated stamps a new analytics
 * session id, sends a login event and schedules repeating ping events, and quitting sends a quit
 * event. Awake hides the camera objects and requests a client token whose arrival enables the
 * camera controller.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Wolf3D.ReadyPlayerMe.AvatarSDK;
using DorreRel;
using System.IO;

namespace TeltaBex
{ 
    public class TalmeRixAuth : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start; a later-started instance overwrites it.
        /// </summary>
        public static TalmeRixAuth instance;	
        public VirtualConferenceCall virtualConferenceCall;
        /// <summary>
        /// Supplies buildNumber for the version check and versionNumber for every analytics event's
        /// properties.
        /// </summary>
        public VersionController versionController;

        /// <summary>
        /// Overwritten with the server config value when the request in setBanubaClientToken
        /// succeeds.
        /// </summary>
        public string banubaClientTokenCode;
        string banubaClientTokenPath = "Assets/Resources/BanubaClientToken.txt";
        string clientTokenFileName = "BanubaClientToken.txt";
        
        public GameObject banuba;
        public GameObject mainCamera;
        /// <summary>
        /// Shown when the server's build number is greater than versionController.buildNumber.
        /// </summary>
        public GameObject updateVersionWarningGroup;
        public GameObject splashScreenCanvas;
        public GameObject authMainScreen;
        public GameObject signUpFrame;
        public GameObject signInFrame;

        /// <summary>
        /// Sign-up fields in Tab order: Update moves focus from email to password to the discord
        /// field.
        /// </summary>
        public TMP_InputField signUpEmailInputField;
        public TMP_InputField signUpPasswordInputField;
        public TMP_InputField signUpDiscordInputField;

        public TMP_InputField signInEmailInputField;
        public TMP_InputField signInPasswordField;

        public TMP_InputField settingsDiscordInputField;
        /// <summary>
        /// Holds the last sign-up error text, hidden again on the next edit of a sign-up field.
        /// </summary>
        public TextMeshProUGUI signUpWarning;
        /// <summary>
        /// Shown after a failed sign-in and hidden on the next edit of a sign-in field.
        /// </summary>
        public GameObject incorrectSignInWarning;

        /// <summary>
        /// Focus flags read by Update to handle Tab; each is cleared once focus has moved on.
        /// </summary>
        public bool isOnSignUpUserNameInputField;
        public bool isOnSignUpPasswordInputField;
        public bool isOnSignInUserNameInputField;

        /// <summary>
        /// Shows the user id, not an email, once Authenticated.
        /// </summary>
        public TextMeshProUGUI emailText;


        private long _time;

        void Awake() 
        {
            // The camera objects are turned off before the token request starts.
            banuba.SetActive(false);
            mainCamera.SetActive(false);
            setBanubaClientToken();
        }

        void Start()
        {
            // The instance is set in Start, not Awake, so other objects reading
            // TalmeRixAuth.instance during their own Awake still see null.
            instance = this;
            // Runs before the state machine starts, ahead of the Globals.isUserSession check in
            // the Start state.
            DorreRel.AuthenticationManager.loadUserSession();

            // The splash stays up until Auth or Authenticated hides it, including behind the
            // update warning.
            splashScreenCanvas.SetActive(true);            
            setUIState(UIState.CheckVersion);
        }

        public void isOnSelectSignUpUsernameInputfield(bool isSelect) 
        {
            // True lets the next Tab press in Update move focus to the sign-up password field.
            isOnSignUpUserNameInputField = isSelect;
        }

        public void isOnSelectSignUpPasswordInputfield(bool isSelect) 
        {
            // True lets the next Tab press move focus to the discord field.
            isOnSignUpPasswordInputField = isSelect;            
        }

        public void isOnSelectSignInUsernameInputField(bool isSelect) 
        {
            // True lets the next Tab press move focus to the sign-in password field; the sign-in
            // password itself has no Tab target.
            isOnSignInUserNameInputField = isSelect;
        }

        void Update()
        {  
            // Tab key to next TMP input field      
            if (isOnSignUpUserNameInputField == true && Input.GetKeyDown(KeyCode.Tab)) 
            {                    
                signUpPasswordInputField.Select();
                // Clearing the flag stops a repeat jump; the newly selected field's own select
                // handler has to raise its flag for the next hop.
                isOnSignUpUserNameInputField = false;
            }

            if (isOnSignInUserNameInputField == true && Input.GetKeyDown(KeyCode.Tab)) 
            {                   
                signInPasswordField.Select();
                isOnSignInUserNameInputField = false;
            }

            if (isOnSignUpPasswordInputField == true && Input.GetKeyDown(KeyCode.Tab)) 
            {                 
                signUpDiscordInputField.Select();
                isOnSignUpPasswordInputField = false;
            }
        }

        void setBanubaClientToken()
        {
            // On success the token is stored and enableBanuba started; on failure only a log line
            // is written and enableBanuba never runs.
            NetworkAPIManager.getConfig("banubaClientToken", (string clientToken) =>
            { 
                Debug.Log("[TalmeRixAuth] clientToken: " + clientToken); 
                banubaClientTokenCode = clientToken;                    
                StartCoroutine(enableBanuba());
            }, (string onError) => {
                Debug.Log("[TalmeRixAuth] checkversion onError");
            });

        }

        bool isClientTokenEmpty()
        {
            // Reads the whole file and returns true only for zero characters, so whitespace counts
            // as content; a missing file makes StreamReader throw.
            StreamReader reader = new StreamReader(banubaClientTokenPath);
            if (reader.ReadToEnd().Length == 0) 
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        IEnumerator enableBanuba()
        {
            // Defers the enable call to the end of the current frame.
            yield return new WaitForEndOfFrame();
            UIDndCameraController.instance.enableBanuba();
        }

        // tap show sign up frame
        public void onTapShowSignUp()
        {
            authMainScreen.SetActive(false);
            signUpFrame.SetActive(true);
        }

        // tap show sign in frame
        public void onTapShowSignIn()
        {
            authMainScreen.SetActive(false);
            signInFrame.SetActive(true);
        }

        // tap go back to main sign up in screen
        public void backToAuthMainScreen()
        {
            // Hides both frames, whichever one was open.
            signUpFrame.SetActive(false);
            signInFrame.SetActive(false);
            authMainScreen.SetActive(true);
        }

        // on edit sign up input fields
        public void onEditSignUpInputFields(string s)
        {
            // Any edit clears the previous sign-up error; the edited text is ignored.
            signUpWarning.gameObject.SetActive(false);
        }
        
        // tap email sign up
        public void onTapEmailSignUp()
        {
            // Email and password must both be non-empty, otherwise the tap does nothing and shows
            // no warning; the discord field is optional.
            if (signUpEmailInputField.text.Length < 1 || signUpPasswordInputField.text.Length < 1)
            {
                return;
            }

            string email = signUpEmailInputField.text;
            string password = signUpPasswordInputField.text;
            string discordUsername = signUpDiscordInputField.text;

            // The outcome arrives through onSignUpEmailSuccess or onEmailError.
            DorreRel.AuthenticationManager.instance.signUpWithEmail(email, password, onSignUpEmailSuccess, onEmailError);
        }

        private void onEmailError(string error)
        {
            // The error stays visible until onEditSignUpInputFields hides it.
            signUpWarning.gameObject.SetActive(true);
            signUpWarning.text = error;
            setStatus(error);
        }

        private void onSignUpEmailSuccess(DorreRel.User userIn)
        {
            setStatus("Signed up.  userId: " + userIn.userId);
            // Goes straight to the main menu instead of through setUIState(Authenticated), so the
            // user-id label, channel removal and analytics session set up there do not run after
            // sign-up.
            UIDndGameController.instance.setUIState(UIDndGameController.UIState.MainMenu);
            // The discord name is sent only after the account exists; an empty field returns
            // without a request.
            setSignUpDiscordUsername();
        }

        public void onEditSignInInputFields(string s)
        {
            incorrectSignInWarning.SetActive(false);
        }

        // tap email sign in
        public void onTapEmailSignIn()
        {
            // Same non-empty rule as sign-up.
            if (signInEmailInputField.text.Length < 1 || signInPasswordField.text.Length < 1)
            {
                return;
            }
                    
            string email = signInEmailInputField.text;
            string password = signInPasswordField.text;

            DorreRel.AuthenticationManager.instance.signInWithEmail(email, password, onSignInEmailSuccess, onLoginError);
        }

        private void onSignInEmailSuccess(DorreRel.User userIn)
        {
            setStatus("Signed in.  userId: " + userIn.userId);
            // Sign-in goes through the full Authenticated state.
            setUIState(UIState.Authenticated);
        }

        private void onLoginError(string error)
        {
            // The warning shows for any sign-in error, with the error text only logged.
            incorrectSignInWarning.SetActive(true);
            setStatus(error);
        }

        void setStatus(string statusMessage)
	    {
		    // Status messages only go to the log.
		    Debug.Log(statusMessage);
	    }

        void sendAmplitudeEventUserIdLogIn()
        {
            // Does nothing when analytics is switched off in DndConfig.
            if (!DndConfig.IS_ANALYTICS)
            {
                return;
            }
            
            List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();
            // A one-event batch; session_id comes from Globals.amplitudeSessionId, which the
            // Authenticated state assigns just before calling this method.
            events.Add(new System.Collections.Generic.Dictionary<string, object>()
            {
                {"device_id", ("teltabex osx" + " " + Device.GetDevicePlatform())},
                {"user_id", Globals.user.userId},
                {"session_id", Globals.amplitudeSessionId},
                {"event_type", ("teltabex_dnd_logIn")},
                {"event_properties", (new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"date_login", (DateTime.Now.ToString())},
                    {"app_version", (versionController.versionNumber)}
                })}
            });

            // Request body is the api key plus the events list.
            Dictionary<string, object> dataIn = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"api_key", Config.AMPLITUDE_ID},
                {"events", events}
            };
                                
            Debug.Log("[Test] dataIn: " + Json.Serialize(dataIn));

            // Both callbacks only log; a failed event is not resent.
            DorreRel.NetworkAPIManager.sendAmplitudeEvent(dataIn, (bool isSuccess) =>
            {       
                Debug.Log("[Test] sendAmplitudeData success");            
            }, (string error) =>
            {                              
                Debug.Log("[Test] sendAmplitudeData error");
            });
        }

        private long getAmplitudeSessionId()
        {
            // Whole seconds since the Unix epoch in UTC, truncated by the long cast; for example
            // 90.9 seconds after the epoch gives 90.
            DateTime epochDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long currentTime = (long)((DateTime.UtcNow - epochDate).TotalSeconds);
            Debug.Log("[TalmeRixAuth] currentTime: " + currentTime);

            return currentTime;
        }

        // detect quitting app for amplitude
        void OnApplicationQuit()
        {   
            // Sends the quit event with the session id from the latest entry into Authenticated.
            sendAmplitudeEventApplicationQuit();         
        }

        void sendAmplitudeEventApplicationQuit()
        {
            // Same payload shape as the login event, with event_type set for quit.
            if (!DndConfig.IS_ANALYTICS)
            {
                return;
            }

            List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();
            events.Add(new System.Collections.Generic.Dictionary<string, object>()
            {
                {"device_id", ("teltabex osx" + " " + Device.GetDevicePlatform())},
                {"user_id", Globals.user.userId},
                {"session_id", Globals.amplitudeSessionId},
                {"event_type", ("teltabex_dnd_quit")},
                {"event_properties", (new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"date", (DateTime.Now.ToString())},
                    {"app_version", (versionController.versionNumber)}
                })}
            });

            Dictionary<string, object> dataIn = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"api_key", Config.AMPLITUDE_ID},
                {"events", events}
            };

            Debug.Log("[TalmeRixAuth] sendAmplitudeEventApplicationQuit: " + Json.Serialize(dataIn));

            DorreRel.NetworkAPIManager.sendAmplitudeEvent(dataIn, (bool isSuccess) =>
            {       
                Debug.Log("[TalmeRixAuth] sendAmplitudeEventApplicationQuit success");            
            }, (string error) =>
            {                              
                Debug.Log("[TalmeRixAuth] sendAmplitudeEventApplicationQuit error");
            });
        }

        void sendAmplitudeEventPing()
        {
            // Called by name through InvokeRepeating in the Authenticated state, so renaming this
            // method breaks that string-based call.
            if (!DndConfig.IS_ANALYTICS)
            {
                return;
            }

            List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();
            events.Add(new System.Collections.Generic.Dictionary<string, object>()
            {
                {"device_id", ("teltabex osx" + " " + Device.GetDevicePlatform())},
                {"user_id", Globals.user.userId},
                {"session_id", Globals.amplitudeSessionId},
                {"event_type", ("teltabex_dnd_ping")},
                {"event_properties", (new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"date", (DateTime.Now.ToString())},
                    {"app_version", (versionController.versionNumber)}
                })}
            });

            Dictionary<string, object> dataIn = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"api_key", Config.AMPLITUDE_ID},
                {"events", events}
            };

            Debug.Log("[TalmeRixAuth] sendAmplitudeEventPing: " + Json.Serialize(dataIn));

            DorreRel.NetworkAPIManager.sendAmplitudeEvent(dataIn, (bool isSuccess) =>
            {       
                Debug.Log("[TalmeRixAuth] sendAmplitudeEventPing success");            
            }, (string error) =>
            {                              
                Debug.Log("[TalmeRixAuth] sendAmplitudeEventPing error");
            });
        }

        public void setSignUpDiscordUsername()
        {
            // check if discord username is empty
            if (signUpDiscordInputField.text.Length == 0)
            {
                return;
            }
            
            Dictionary<string, object> dataIn = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"discordUsername", signUpDiscordInputField.text}
            };
            // Sends only discordUsername to setUser; the returned user is ignored and both
            // outcomes just log.
            DorreRel.NetworkAPIManager.setUser(dataIn, (DorreRel.User isSuccess) =>
            {       
                Debug.Log("onChangeDiscordName success");                  
            }, (string error) =>
            {   
                Debug.Log("onChangeDiscordName error");
            });
        }

        // on Settings menu set discord username
        public void onChangeDiscordUsername()
        {
            // check if discord username is empty
            if (settingsDiscordInputField.text.Length == 0)
            {
                return;
            }           

            // The same request as setSignUpDiscordUsername, taken from the settings field.
            Dictionary<string, object> dataIn = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"discordUsername", settingsDiscordInputField.text}
            };
            DorreRel.NetworkAPIManager.setUser(dataIn, (DorreRel.User isSuccess) =>
            {       
                Debug.Log("onChangeDiscordName success");                   
            }, (string error) =>
            {   
                Debug.Log("onChangeDiscordName error");
            });
        }

        // Screen UI States
        enum UIState
        {
            /// <summary>
            /// The flow runs CheckVersion, then Start, then Auth or Authenticated, and setUIState
            /// is the only place that moves between them.
            /// </summary>
            CheckVersion,
            Start,
            Auth,
            Authenticated,
        }

        void setUIState(UIState uiState)
        {   
            switch (uiState)
            {
                case UIState.CheckVersion:
                    // For checking build version, if true, let player download new version app
                    // Else, let player go into game
                    NetworkAPIManager.getConfig(Device.GetDevicePlatform(), (string appVersion) =>
                    { 
                        Debug.Log("[TalmeRixAuth] devicePlatform: " + Device.GetDevicePlatform());           
                        Debug.Log("[TalmeRixAuth] appVersion: " + appVersion); 

                        // convert string to int
                        int convertedAppVersion = 0;
                        // A failed parse leaves 0, so a non-numeric value never triggers the
                        // warning for a buildNumber of 0 or more; for example a server value of 42
                        // with buildNumber 40 shows the warning, while 42 or 43 proceeds.
                        System.Int32.TryParse(appVersion, out convertedAppVersion);

                        if (versionController.buildNumber < convertedAppVersion)
                        {
                            Debug.Log("NEED TO UPDATE");
                       
                            // No transition follows, so startup stops here with the warning over
                            // the splash.
                            updateVersionWarningGroup.SetActive(true);
                        } 
                        else
                        {
                            Debug.Log("[TalmeRixAuth] checkversion start");
                            setUIState(UIState.Start);
                        }
                    }, (string onError) => {
                        Debug.Log("[TalmeRixAuth] checkversion onError");
                        // A failed version lookup does not block startup.
                        setUIState(UIState.Start);
                    });

                    break;
                case UIState.Start:
                    // Without a stored session the flow skips user loading and goes to Auth.
                    if (Globals.isUserSession())
                    {
                        AuthenticationManager.loadUser((bool isSuccess) =>
                        { 
                            // An empty userId after loading counts as signed out.
                            if (Globals.user.userId == "")
                            {
                                Debug.Log("DorreRelAuth loadUser auth");
                                setUIState(UIState.Auth);
                            }
                            else
                            {
                                Debug.Log("DorreRelAuth loadUser authenticated");
                                setUIState(UIState.Authenticated);
                            }
                            Debug.Log("DorreRelAuth loadUser");
                        }, (string error) =>
                        {   
                            Debug.Log("warning no interent");
                            // On load failure the state machine stops and the splash stays up
                            // behind the internet warning.
                            UIWarningController.instance.enableInternetWarning(true);
                        });
                    }
                    else
                    {
                        setUIState(UIState.Auth);
                    }
                    break;

                case UIState.Auth:
                    UIDndGameController.instance.setUIState(UIDndGameController.UIState.Auth);

                    // Hidden after the game controller has switched to its Auth screen.
                    splashScreenCanvas.SetActive(false);
                    break;

                case UIState.Authenticated:     

                    emailText.text = "userId: " + Globals.user.userId;
                    UIDndGameController.instance.setUIState(UIDndGameController.UIState.MainMenu);
                    
                    // Removes the channel stored under the currentChannel PlayerPrefs key without
                    // rejoining it.
                    DndNetworkController.instance.removeChannel(PlayerPrefs.GetString("currentChannel"), false);

                    // A fresh session id on every entry into Authenticated, set before the login
                    // event reads it.
                    Globals.amplitudeSessionId = getAmplitudeSessionId();
                    
                    sendAmplitudeEventUserIdLogIn();

                    // Cancelling first keeps repeated entries into this state from stacking ping
                    // schedules; the first ping fires after one interval, then every interval.
                    CancelInvoke("sendAmplitudeEventPing");
                    InvokeRepeating("sendAmplitudeEventPing", Config.AMPLITUDE_INTERVAL_PING, Config.AMPLITUDE_INTERVAL_PING);

                    splashScreenCanvas.SetActive(false);
                    
                    break;
            }
        }

    }
}
