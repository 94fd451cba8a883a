/*
 * Runs the profile screen: it shows the signed-in user's name, username and photo, lets the user
 * pick a new photo from a file, and saves edits to the username, full name and photo. Username
 * input is debounced and checked against a pattern and, unless unchanged, against the server; only
 * a valid free name enables the save button. Saving sends the name fields with setUser and, when a
 * photo was picked, starts a separate chain that creates a content entry, uploads JPG bytes and
 * sets urlPhoto. _isImportedPhoto decides which chain hides the loading overlay and closes the
 * edit group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using Crosstales.FB;

namespace DorreRel
{
    public class UIProfileController : MonoBehaviour
    {
        public static UIProfileController instance;
        public TextMeshProUGUI profileName;
        public TextMeshProUGUI profileUsername;
        public RawImage profileImage;
        
        public RawImage editProfileImage;
        
        public GameObject editProfileGroup;
        public TMP_InputField renameUsernameInputField;
        public TMP_InputField renameFullNameInputField;
        public Animator usernameWarning;
        public GameObject profileSaveButton;
        public GameObject usernameCheck;

        /// <summary>
        /// Latest username input in lower case; read by checkingValidUsername when the debounce
        /// fires.
        /// </summary>
        private string _username;
        /// <summary>
        /// Start of the current debounce window from TimeUtil.Current, or 0 when no check is
        /// pending.
        /// </summary>
        private long _time;

        /// <summary>
        /// Set by onPickImage and cleared at the start of onTapProfilePhoto and after a successful
        /// photo save.
        /// </summary>
        private bool _isImportedPhoto;
        private Texture2D _selectedProfileTexture;
        
        #region Match Username
        /// <summary>
        /// Accepts 1 to 15 characters of letters, digits, dot and underscore, not starting or
        /// ending with a dot or underscore and with no two of them in a row. Example: a.b_c passes;
        /// _ab, ab. and a..b fail.
        /// </summary>
        private const string MatchUsernamePattern =
            @"^(?=.{1,15}$)(?![_.])(?!.*[_.]{2})[a-zA-Z0-9._]+(?<![_.])$";
        #endregion
        
        #region Unity Functions
        private void Start()
        {
            instance = this;
            setKeyboardControlSettings();
        }

        private void setKeyboardControlSettings()
        {
        }
        
        #endregion
        
        #region Profile
        public void fillInProfile()
        {
            // Text and both images come from Globals.user, so it must be updated before this runs.
            profileName.text = "Hi " + Globals.user.name + "!";
            profileUsername.text = "@" + Globals.user.username;

            MediaController.instance.loadImage(profileImage, Globals.user.urlPhoto);
            MediaController.instance.loadImage(editProfileImage, Globals.user.urlPhoto);
        }
        #endregion
        
        #region Change Photo
        public void onTapProfilePhoto()
        {
            // Cleared before the pick, so after a cancelled pick an earlier selection is not
            // uploaded on save.
            _isImportedPhoto = false;
            // The photo is picked with the file browser; a cancelled pick or a file that is no image changes nothing.
            string path = FileBrowser.Instance.OpenSingleFile("*");
            // The 1x1 texture is only a start; LoadImage replaces its size and pixels with the
            // decoded image and returns false for data it cannot decode.
            Texture2D texture = new Texture2D(1, 1);
            if (!string.IsNullOrEmpty(path) && texture.LoadImage(File.ReadAllBytes(path)))
            {
                onPickImage(texture);
            }
        }

        private void onPickImage(Texture2D texture2D)
        {
            Debug.Log("[Test] onPickImage texture: " + texture2D);
            editProfileImage.texture = texture2D;
            _selectedProfileTexture = texture2D;
            _isImportedPhoto = true;
        }
        #endregion
        
        #region Rename Username and FullName
        public void showUsernameAndFullName()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("userId", Globals.user.userId);
            NetworkAPIManager.getUser(obj, delegate(User user)
            {
                renameUsernameInputField.text = user.username;
                renameFullNameInputField.text = user.name;
                // The current profile image becomes the selected texture; the cast yields null if
                // it is not a Texture2D.
                _selectedProfileTexture = profileImage.texture as Texture2D;
            },
            delegate(string error)
            {
                Debug.Log("[UIProfileController] error showingUsernameAndFullName");
            });
        }

        public void onTapUpdateUsernameAndFullname()
        {
            UILobbyController.instance.enableLoadingBoxOverlayCanvas(true, "loading");
            Dictionary<string, object> obj = new Dictionary<string, object>();
            // The username is sent in lower case, matching what checkForValidUsername validated.
            obj.Add("username", renameUsernameInputField.text.ToLower());
            obj.Add("name", renameFullNameInputField.text);
            
            NetworkAPIManager.setUser(obj, delegate(User user)
            {
                Debug.Log("[UIProfileController] successfully updated username and password");
                Globals.user.username = user.username;
                Globals.user.name = user.name;
                
                // With a picked photo, the overlay and edit group are left to the photo chain,
                // which finishes them on success.
                if (!_isImportedPhoto)
                {
                    UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
                    editProfileGroup.SetActive(false);
                    fillInProfile();
                }
            },
            delegate(string error)
            {
                Debug.Log("[UIProfileController] error updating username and password");
                UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
            });

            // Starts right away, so the photo chain runs alongside the name update instead of
            // after it.
            if (_isImportedPhoto) saveProfileImagePhoto();
        }

        private void saveProfileImagePhoto()
        {
            // Both images show the new texture before any upload result is known.
            profileImage.texture = _selectedProfileTexture;
            editProfileImage.texture = _selectedProfileTexture;

            byte[] bytes = _selectedProfileTexture.EncodeToJPG();
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("bucket", "contentugc");
            obj.Add("extension", "jpg");
            NetworkAPIManager.newContent(obj, delegate(Dictionary<string, object> contentOut)
                {
                    string url = Parser.getString(contentOut, "url", "");
                    // The upload file name is the last segment of the returned url; for a/b/c.jpg
                    // it is c.jpg.
                    string fileName = Path.GetFileName(url);
                    // The photo URL is set only when the upload succeeded.
                    NetworkAPIManager.uploadBytes("contentugc", "", fileName, bytes, "image/jpeg", delegate (bool isSuccess)
                    {
                        Debug.Log("[Test] uploadBytes: " + isSuccess);
                        if (!isSuccess)
                        {
                            UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
                            // On a failed upload only the overlay is hidden; urlPhoto is not
                            // changed and the edit group stays open.
                            return;
                        }
                        Dictionary<string, object> userObj = new Dictionary<string, object>();
                        userObj.Add("urlPhoto", url);
                        NetworkAPIManager.setUser(userObj, delegate(User user)
                        {
                            Debug.Log("[DorreRelAuth] successfully setUser onPickImage");
                            Globals.user.urlPhoto = user.urlPhoto;
                            editProfileGroup.SetActive(false);
                            fillInProfile();
                            UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
                            _isImportedPhoto = false;
                        },
                        delegate(string error)
                        {
                            Debug.Log("[DorreRelAuth] error setUser onPickImage");
                            UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
                        });
                    });
                },
                delegate(string error)
                {
                    Debug.Log("[Test] newContent: " + error);
                    UILobbyController.instance.enableLoadingBoxOverlayCanvas(false, "loading");
                });
        }
        #endregion
        
        #region Rename Username
        public void onTapShowEditProfileGroup(bool isShow)
        {
            // Equivalent to editProfileGroup.SetActive(isShow).
            if (isShow)
            {
                editProfileGroup.SetActive(true);
            }
            else
            {
                editProfileGroup.SetActive(false);
            }
        }
        
        public void checkForValidUsername(string usernameInput)
        {
            // Every change first hides the warning and check mark and disables the save button;
            // only checkingValidUsername enables it again.
            usernameWarning.Play("text_invisible", -1, 0f);
            profileSaveButton.GetComponent<Animator>().Play("continueButton_instantGrey");
            profileSaveButton.GetComponent<Button>().enabled = false;
            usernameCheck.SetActive(false);

            _username = usernameInput.ToLower();
            // The first change stamps the time and schedules a check. A later change cancels the
            // pending check. If it comes within Config.INTERVAL_INPUT_CHANGE ms of the stamp, it
            // restamps and reschedules, so the check runs one interval after the last quick
            // change; otherwise the check runs at once.
            if (_time == 0)
            {
                _time = TimeUtil.Current();
            }
            else
            {
                CancelInvoke("checkingValidUsername");

                // check if it is not rapidly clicking
                if (TimeUtil.MilliSecondsElapsed(_time) < Config.INTERVAL_INPUT_CHANGE)
                {
                    _time = TimeUtil.Current();
                }
                else
                {
                    checkingValidUsername();
                    return;
                }
            }
            
            // Invoke takes seconds, so the millisecond interval is divided by 1000; 500 ms would
            // become 0.5 s.
            Invoke("checkingValidUsername", Config.INTERVAL_INPUT_CHANGE/1000f);
        }
        
        private void checkingValidUsername()
        {
            // Reset so the next change starts a new window.
            _time = 0;
            if (_username.Length > 0 && IsUsername(_username))
            {
                // The user's own current username is accepted without asking the server.
                if (_username == Globals.user.username)
                {
                    usernameCheck.SetActive(true);
                    usernameWarning.Play("text_invisible", -1, 0f);
                    profileSaveButton.GetComponent<Button>().enabled = true;
                    profileSaveButton.GetComponent<Animator>().Play("continueButton_Lit");
                    return;
                }
                
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("username", _username);
                NetworkAPIManager.isUserExists(obj, delegate(bool isUserExists)
                {
                    // A response for a name the user has since changed is ignored.
                    if ((string)obj["username"] != _username) return;
                    if (isUserExists)
                    {
                        //Username is already taken
                        Debug.Log("dorreRelAuth checkingForValidUsername: user exists");
                        usernameWarning.Play("textWarning", -1, 0f);
                        usernameCheck.SetActive(false);
                    }
                    else
                    {
                        //Username is valid
                        Debug.Log("dorreRelAuth checkingForValidUsername: user does not exists");
                        usernameCheck.SetActive(true);
                        usernameWarning.Play("text_invisible", -1, 0f);
                        profileSaveButton.GetComponent<Button>().enabled = true;
                        profileSaveButton.GetComponent<Animator>().Play("continueButton_Lit");
                    }
                },
                null);
            }
            else
            {
                // An invalid name leaves the save button disabled and shows no warning.
                usernameCheck.SetActive(false);
            }
        }
        
        private bool IsUsername(string username)
        {
            return username != null && Regex.IsMatch(username, MatchUsernamePattern);
        }
        #endregion
    }
}
