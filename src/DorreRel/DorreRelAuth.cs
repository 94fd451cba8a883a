/*
 * Runs the account flow before the lobby opens. It checks the app version, signs users in by email
 * or SMS, signs them up by email with an optional school-address check, and then collects the
 * profile, phone, contacts and permissions pages. Unity UI events call the public onTap and
 * checkFor methods. These methods check the input, call NetworkAPIManager or
 * AuthenticationManager, and move on by calling setUIState from the result callbacks. setUIState
 * maps each step to page moves and canvas toggles, and several of its cases call it again, so
 * startup runs through CheckVersion, Start and then Auth or Authenticated. Validation state is
 * kept both in private flags and in whether the check-mark objects are active, and the continue
 * buttons read that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using MEC;

namespace DorreRel {
  /// <summary>
  /// Start fetches DorreRelRoom, PermissionsController and UILobbyController with GetComponent, so
  /// they must sit on the same GameObject as this component.
  /// </summary>
  public class DorreRelAuth : MonoBehaviour {
    /// <summary>
    /// Awake sets this to the most recently awakened instance, and other code reaches the component
    /// through it.
    /// </summary>
    public static DorreRelAuth instance = null;

    public ScreenSwipe uiScreenSwipe;
    public ScreenSwipe logInScreenSwipe;
    public ScreenSwipe smsLogInScreenSwipe;

    public GameObject authView;
    public GameObject lobbyCanvas;
    public GameObject triplePanelOnboarding;
    public GameObject loadingBoxAuthCanvas;

    private DorreRelRoom _dorreRelRoom;
    private PermissionsController _permissionsController;
    private UILobbyController _uiLobbyController;

    /// <summary>
    /// True from a tap on an input field until focus returns to the app. OnApplicationFocus uses it
    /// to decide whether _inputField needs deselecting.
    /// </summary>
    private bool _selectedInputField;
    private TMP_InputField _inputField;

    /// <summary>
    /// Each value is a step passed to setUIState. Intro, Password and Age have empty cases there,
    /// so setting them changes nothing on screen.
    /// </summary>
    private enum UIState {
      CheckVersion,
      CheckAppleSignIn,
      Start,
      Intro,
      StudentSignUp,
      SignUp,
      LogIn,
      EmailLogin,
      ForgotPassword,
      ResetPassword,
      Auth,
      EmailSignUp,
      VerifyEmail,
      Password,
      Authenticated,
      Age,
      Profile,
      SMSLogin,
      SMSVerify,
      Phone,
      PhoneVerify,
      Contacts,
      Permissions,
      SignOut
    }

    /// <summary>
    /// Set to true once the version check returns, whether the config request succeeded or failed.
    /// </summary>
    public bool checkedVersion;
    /// <summary>
    /// Set only after a stored session's user loads successfully in the Start state.
    /// </summary>
    public bool loadedUser;
    /// <summary>
    /// True from the Authenticated state until SignOut. While it is true, Update skips all
    /// input-field handling.
    /// </summary>
    public bool isAuthenticated;
    /// <summary>
    /// Reset to false on entering Authenticated. Nothing else in this class assigns it.
    /// </summary>
    public bool initBanuba;

    [Header("Version Check")]
    public GameObject updateVersionWarningGroup;

    [Header("Sign Up Email/Password")]
    // Sign up
    public TMP_InputField authEmailInputField;
    public TMP_InputField authPasswordField;
    public Animator validEmailWarning;
    public Animator emailExistsWarning;
    public GameObject emailCheck;
    public Animator passwordWarning;
    public GameObject passwordCheck;
    public Animator signUpContinueButton;
    public GameObject appleSignUpButton;
    public GameObject appleSignInButton;
    // verification
    public GameObject emailVerificationPage;
    public Animator verifyEmailErrorWarning;
    public TMP_InputField emailVerificationInputField;
    public GameObject studentsDescription;
    public GameObject loginDescription;
    public TextMeshProUGUI signUpEmailPlaceholderText;
    public GameObject signUpAuthContent;
    public GameObject loginAuthContent;

    [Header("Profile")]
    //profile
    public TMP_InputField authUsernameInputField;
    public TMP_InputField authAgeInputField;
    public TMP_InputField authFullNameInputField;
    public GameObject ageWarning;

    public string username;
    public GameObject usernameCheck;
    public GameObject fullNameCheck;
    public GameObject ageCheck;
    public Animator usernameWarning;
    public GameObject profileContinueButton;
    public GameObject notificationDot;
    public TextMeshProUGUI numberOfInvites;
    public RawImage profileImage;

    [Header("Phone")]
    //phone
    public TMP_InputField authPhoneCountryCodeField;
    public TMP_InputField authPhoneInputField;
    public TMP_InputField authPhoneVerifyInputField;
    public TextMeshProUGUI phoneVerificationDescription;
    public Animator phoneNumberContinueButton;
    public GameObject phoneWarning;
    public Animator verifyCodeWarning;

    [Header("SMS Login")]
    //sms login
    public TMP_InputField authCountryCodeLoginInputField;
    public TMP_InputField authPhoneLoginInputField;
    public TMP_InputField authPhoneLoginVerifyInputField;
    public TextMeshProUGUI phoneLoginVerificationDescription;
    public Animator phoneNumberLoginContinueButton;
    public Animator verifyPhoneLoginContinueButton;
    public GameObject phoneLoginWarning;
    public Animator verifyCodeLoginWarning;

    [Header("Find Friends")]
    public GameObject contactsList;
    public SignUpContactsScrollView signUpContactScrollView;

    [Header("Log In")]
    //login
    public TMP_InputField usernameLoginInputField;
    public TMP_InputField passwordLoginInputField;
    public Animator logInButton;
    public Animator incorrectUsernamePasswordWarning;
    public GameObject usernameLoginCheck;
    public GameObject passwordLoginCheck;

    [Header("Forget Password")]
    public GameObject forgotPasswordScreen;
    public GameObject forgetPasswordNewPasswordScreen;
    public TMP_InputField forgotPasswordEmailInputField;
    public TMP_InputField forgotPasswordCodeInputField;
    public TMP_InputField forgotPasswordNewPasswordInputField;
    public Animator invalidCodeWarning;
    public Animator invalidForgotCodeWarning;
    public Animator invalidForgotEmailWarning;

    /// <summary>
    /// Gates the per-frame reselect in Update. It becomes true only when the Start state reaches
    /// Auth.
    /// </summary>
    public bool canTapInputFields;

    [Header("Facebook")]
    public GameObject connectLoadingScreen;
    public RectTransform toolbar;

    /// <summary>
    /// These flags record whether each continue button is currently lit. The grey animation then
    /// plays only on a change from lit to grey, not on every invalid keystroke.
    /// </summary>
    private bool _loginCorrect;
    private bool _emailIsCorrect;
    private bool _ageIsCorrect;
    private bool _phoneIsCorrect;
    private bool _phoneLoginIsCorrect;
    private bool _passwordIsCorrect;
    private bool _usernameAndNameEntered;


    /// <summary>
    /// Debounce timestamp shared by the email, password and username checks. A value of 0 means no
    /// check is pending, and each scheduled check resets it to 0 when it runs.
    /// </summary>
    private long _time;

    private string _email;
    private string _password;
    private string _fullName;
    /// <summary>
    /// _phone holds the sign-up number and _phoneAuth the login number. Each is the country-code
    /// digits followed by the local digits, with no plus sign.
    /// </summary>
    private string _phone;
    private string _phoneAuth;
    /// <summary>
    /// Captured when the reset code is requested and reused by onTapResetPassword, so the reset
    /// step depends on the request step having run first.
    /// </summary>
    private string _forgotPasswordEmail;
    private string _forgotPasswordCode;
    private string _forgotPasswordNewPassword;

    /// <summary>
    /// Blocks repeat sign-in taps while a request is in flight. Only the sign-in success and
    /// login-error callbacks clear it; until one of them runs, further taps do nothing.
    /// </summary>
    private bool _pressedEmailSignIn;

    /// <summary>
    /// Set by the StudentSignUp, SignUp, LogIn and SignOut states. It decides where the back
    /// buttons on the email pages return to.
    /// </summary>
    private bool _isStudentSignUp;

    /// <summary>
    /// Start of the current foreground session. It is reset on resume and read on pause and quit.
    /// </summary>
    private long _startTime;




    private void Awake() {
      instance = this;
    }

    void Start() {
      _dorreRelRoom = GetComponent<DorreRelRoom>();
      _permissionsController = GetComponent<PermissionsController>();
      _uiLobbyController = GetComponent<UILobbyController>();

      setKeyboardControlSettings();

      // The session is loaded before the version check starts, and the Start state that follows
      // the check reads Globals.isUserSession(). CheckAppleSignIn finishes at once, while
      // CheckVersion only moves on inside a network callback.
      AuthenticationManager.loadUserSession();
      setUIState(UIState.CheckAppleSignIn);
      setUIState(UIState.CheckVersion);

      _startTime = TimeUtil.Current();

      //send app initiated event to amplitude
      AnalyticsManager.sendEvent("initApp", new Dictionary<string, object>());
    }

    private void setKeyboardControlSettings() {
    }

    /// <summary>
    /// While the user is not yet authenticated, any touch re-selects whichever TMP_InputField the
    /// EventSystem has selected. This repeats every frame for as long as a touch is held.
    /// </summary>
    void Update() {
      if (isAuthenticated) {
        return;
      }

      if (Input.touchCount > 0 && canTapInputFields) {
        var selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject != null && selectedObject.GetComponent<TMP_InputField>() != null) {
          selectedObject.GetComponent<TMP_InputField>().Select();
        }
      }
    }

    private void setFPSTo60() {
      UIUtils.setFPSto60();
    }

    public void onTapInputField(TMP_InputField inputField) {
      Debug.Log("[DorreRelAuth] onTapInputField: " + inputField.name);
      _selectedInputField = true;
      _inputField = inputField;
    }

    /// <summary>
    /// Runs when focus returns after a field was tapped. _selectedInputField is only true after
    /// onTapInputField has stored _inputField, so the field is set whenever this runs.
    /// </summary>
    private void deselectInputField() {
      if (_inputField.isFocused) { // if it is focused
        _inputField.DeactivateInputField();
        // Clearing the EventSystem selection is deferred by one frame, so it happens after the
        // field has been deactivated.
        Timing.RunCoroutine(_moveTextEndNextFrame());
      }
      _selectedInputField = false;
    }

    #region UI

    /// <summary>
    /// Waits one frame, then clears the EventSystem selection.
    /// </summary>
    IEnumerator<float> _moveTextEndNextFrame() {
      yield return Timing.WaitForOneFrame;
      EventSystem.current.SetSelectedGameObject(null);
    }

    #region Buttons

    public void onTapLogIn() {
      setUIState(UIState.LogIn);
      AnalyticsManager.tapButton("onTapLogIn");
    }

    public void onTapForgotPassword() {
      setUIState(UIState.ForgotPassword);
      AnalyticsManager.tapButton("onTapForgotPassword");
    }

    /// <summary>
    /// Any success callback advances to the new-password page. An error plays the invalid-email
    /// warning and stays on the current page.
    /// </summary>
    public void onTapSendForgotPasswordCodeToEmail() {
      _forgotPasswordEmail = forgotPasswordEmailInputField.text;

      var attributes = new Dictionary<string, object>();
      attributes.Add("authId", _forgotPasswordEmail);
      NetworkAPIManager.forgotPassword(attributes, (isSuccess) => {
        setUIState(UIState.ResetPassword);
      }, (error) => {
        invalidForgotEmailWarning.gameObject.SetActive(true);
        invalidForgotEmailWarning.Play("incorrect_animateIn", -1, 0);
        Debug.Log("[DorreRelAuth] onTapSendForgotPasswordCodeToEmail error");
      });
    }

    /// <summary>
    /// Sends the email stored by the previous step, the typed code and the new password, with the
    /// password under authToken. Success returns to LogIn, and an error shows the invalid-code
    /// warning.
    /// </summary>
    public void onTapResetPassword() {
      _forgotPasswordCode = forgotPasswordCodeInputField.text;
      _forgotPasswordNewPassword = forgotPasswordNewPasswordInputField.text;

      var attributes = new Dictionary<string, object>();
      attributes.Add("authId", _forgotPasswordEmail);
      attributes.Add("authToken", _forgotPasswordNewPassword);
      attributes.Add("emailCode", _forgotPasswordCode);
      NetworkAPIManager.resetPassword(attributes, (isSuccess) => {
        setUIState(UIState.LogIn);
      }, (error) => {
        Debug.Log("[DorreRelAuth] onTapResetPassword error");
        invalidForgotCodeWarning.gameObject.SetActive(true);
        invalidForgotCodeWarning.Play("incorrect_animateIn", -1, 0);
      });
    }

    public void onTapSMSLogIn() {
      setUIState(UIState.SMSLogin);
      AnalyticsManager.tapButton("onTapSMSLogIn");
    }

    /// <summary>
    /// The check-mark objects double as state: CheckIfUsernameAndPasswordInputted reads their
    /// activeSelf. Each field handler therefore sets its own mark before calling it.
    /// </summary>
    public void checkForValidUsernameLogin(string usernameInput) {
      if (usernameInput.Length > 0) {
        usernameLoginCheck.SetActive(true);
      } else {
        usernameLoginCheck.SetActive(false);
      }
      CheckIfUsernameAndPasswordInputted();
    }

    public void checkForValidPasswordLogin(string passwordInput) {
      if (passwordInput.Length > 0) {
        passwordLoginCheck.SetActive(true);
      } else {
        passwordLoginCheck.SetActive(false);
      }
      CheckIfUsernameAndPasswordInputted();
    }

    /// <summary>
    /// Lights the log-in button only when both marks are active. It greys the button again only if
    /// it was lit before, as tracked by _loginCorrect.
    /// </summary>
    public void CheckIfUsernameAndPasswordInputted() {
      if (usernameLoginCheck.activeSelf && passwordLoginCheck.activeSelf) {
        logInButton.Play("continueButton_Lit");
        logInButton.GetComponent<Button>().enabled = true;
        _loginCorrect = true;
      } else {
        if (_loginCorrect) {
          logInButton.Play("continueButton_Grey");
          logInButton.GetComponent<Button>().enabled = false;
          _loginCorrect = false;
        }
      }
    }

    /// <summary>
    /// Each keystroke first hides both warnings, greys the continue button and clears the email
    /// mark. A result from earlier text therefore cannot leave the button enabled while the user is
    /// still typing.
    /// </summary>
    public void checkForValidEmail(string emailInput) {
      emailExistsWarning.Play("warning_invisible");
      validEmailWarning.Play("warning_invisible");
      signUpContinueButton.Play("continueButton_instantGrey");
      signUpContinueButton.GetComponent<Button>().enabled = false;
      emailCheck.SetActive(false);

      _email = emailInput;

      //debounce email input
      if (_time == 0) {
        // First keystroke after idle: the time is recorded, and the code falls through to schedule
        // the check.
        _time = TimeUtil.Current();
      } else {
        // A later keystroke cancels the pending check. Within the interval the timer restarts;
        // otherwise the check runs at once. Keystrokes arriving faster than the interval keep
        // pushing the check back until typing pauses.
        CancelInvoke("checkingForValidEmail");
        if (TimeUtil.MilliSecondsElapsed(_time) < Config.INTERVAL_INPUT_CHANGE) {
          _time = TimeUtil.Current();
        } else {
          checkingForValidEmail();
          return;
        }
      }
      // INTERVAL_INPUT_CHANGE is in milliseconds and Invoke takes seconds. A setting of 500, for
      // example, would give a 0.5 second delay.
      Invoke("checkingForValidEmail", (float)Config.INTERVAL_INPUT_CHANGE / 1000.0f);
    }

    /// <summary>
    /// Invoked by name from checkForValidEmail. Empty input only clears the timer. Text that passes
    /// IsEmail is checked with the server, and only an address with no existing user gets the check
    /// mark.
    /// </summary>
    private void checkingForValidEmail() {
      _time = 0;

      if (_email.Length < 1) {
        return;
      }

      if (IsEmail(_email)) {

        var attributes = new Dictionary<string, object>();
        attributes.Add("authId", _email);

        NetworkAPIManager.isUserExists(attributes, (isUserExists) => {
          // Drops the reply if the user has typed a different address since the request was sent,
          // so an old answer cannot mark the current text.
          if ((string)attributes["authId"] != _email) return;
          if (isUserExists) {
            Debug.Log("dorreRelAuth checkingForValidEmail: user exists");
            emailExistsWarning.Play("valid_email_warning_animIn", -1, 0);
            if (_emailIsCorrect) {
              signUpContinueButton.Play("continue_button_grey");
              signUpContinueButton.GetComponent<Button>().enabled = false;
              emailCheck.SetActive(false);
            }
          } else {
            Debug.Log("dorreRelAuth checkingForValidEmail: user does not");
            emailCheck.SetActive(true);
            checkIfEmailAndPasswordIsValid();
            _emailIsCorrect = true;
          }
        });
      } else {
        validEmailWarning.Play("valid_email_warning_animIn", -1, 0);
        if (_emailIsCorrect) {
          signUpContinueButton.Play("continueButton_Grey");
          signUpContinueButton.GetComponent<Button>().enabled = false;
          emailCheck.SetActive(false);
          _emailIsCorrect = false;
        }
      }
    }

    public void returnKeyEmail(string emailInput) {
      if (IsEmail(emailInput)) {
        emailCheck.SetActive(true);
        checkIfEmailAndPasswordIsValid();
      }
    }

    /// <summary>
    /// A loose check: the text only needs an "@" and a "." anywhere in it. For example, "a.b@c"
    /// passes and "ab@cd" fails.
    /// </summary>
    private bool IsEmail(string email) {
      return email != null && email.IndexOf("@") != -1 && email.IndexOf(".") != -1;
    }

    /// <summary>
    /// Uses the same debounce scheme as the email field and shares the same _time field.
    /// </summary>
    public void checkForValidPassword(string passwordInput) {
      signUpContinueButton.Play("continueButton_instantGrey");
      signUpContinueButton.GetComponent<Button>().enabled = false;
      passwordWarning.Play("warning_invisible");
      _password = passwordInput;
      passwordCheck.SetActive(false);

      if (_time == 0) {
        _time = TimeUtil.Current();
      } else {
        CancelInvoke("checkingForValidPassword");
        if (TimeUtil.MilliSecondsElapsed(_time) < Config.INTERVAL_INPUT_CHANGE) {
          _time = TimeUtil.Current();
        } else {
          checkingForValidPassword();
          return;
        }
      }
      Invoke("checkingForValidPassword", (float)Config.INTERVAL_INPUT_CHANGE / 1000.0f);
    }

    /// <summary>
    /// Public, and also invoked by name. The only password rule is a length of at least 8
    /// characters, checked locally with no server call.
    /// </summary>
    public void checkingForValidPassword() {
      Debug.Log("checkingForValidPassword");
      _time = 0;
      if (_password.Length >= 8) {
        passwordCheck.SetActive(true);
        checkIfEmailAndPasswordIsValid();
        _passwordIsCorrect = true;
      } else {
        passwordWarning.Play("valid_email_warning_animIn", -1, 0);
        if (_passwordIsCorrect) {
          signUpContinueButton.Play("continueButton_Grey");
          signUpContinueButton.GetComponent<Button>().enabled = false;
          passwordCheck.SetActive(false);
          _passwordIsCorrect = false;
        }
      }
    }

    /// <summary>
    /// Only ever lights the button. Greying it is left to the email and password handlers.
    /// </summary>
    private void checkIfEmailAndPasswordIsValid() {
      if (emailCheck.activeSelf && passwordCheck.activeSelf) {
        signUpContinueButton.Play("continueButton_Lit", -1, 0);
        signUpContinueButton.GetComponent<Button>().enabled = true;
      }
    }

    public void onTapProfilePhoto() {
    }

    /// <summary>
    /// Makes three chained requests. newContent returns a URL, the JPEG bytes are uploaded under
    /// that URL's file name, and only after a successful upload is the URL saved as the user's
    /// photo. The preview texture is set before any request, so it shows even if the upload fails.
    /// </summary>
    private void onPickImage(Texture2D texture2D) {
      Debug.Log("[Test] onPickImage texture: " + texture2D);
      profileImage.texture = texture2D;
      byte[] bytes = texture2D.EncodeToJPG();

      // send request for newcontent
      var attributes = new Dictionary<string, object>();
      attributes.Add("bucket", "contentugc");
      attributes.Add("extension", "jpg");

      NetworkAPIManager.newContent(attributes, (contentOut) => {
        string url = Parser.getString(contentOut, "url");
        // For example, a URL ending in /abc.jpg gives the file name abc.jpg.
        string filename = Path.GetFileName(url);

        NetworkAPIManager.uploadBytes("contentugc", "", filename, bytes, "image/jpeg", (isSuccess) => {
          Debug.Log("[Test] uploadBytes: " + isSuccess);
          if (!isSuccess) {
            return;
          }

          var attributesSetUser = new Dictionary<string, object>();
          attributesSetUser.Add("urlPhoto", url);
          NetworkAPIManager.setUser(attributesSetUser, (user) => {
            Debug.Log("[DorreRelAuth] successfully setUser onPickImage");
          }, (error) => {
            Debug.Log("[DorreRelAuth] error setUser onPickImage");
          });
        });
      }, (error) => {
        Debug.Log("[Test] newContent: " + error);
      });
    }

    /// <summary>
    /// The username is lower-cased before the debounce, so availability is checked on the
    /// lower-case form. setUserProfile later saves that same lower-case form.
    /// </summary>
    public void checkForValidUsername(string usernameInput) {
      usernameWarning.Play("text_invisible", -1, 0);
      profileContinueButton.GetComponent<Animator>().Play("continueButton_instantGrey");
      profileContinueButton.GetComponent<Button>().enabled = false;
      usernameCheck.SetActive(false);

      username = usernameInput.ToLower();

      //debounce username input
      if (_time == 0) {
        _time = TimeUtil.Current();
      } else {
        CancelInvoke("checkingValidUsername");
        if (TimeUtil.MilliSecondsElapsed(_time) < Config.INTERVAL_INPUT_CHANGE) {
          _time = TimeUtil.Current();
        } else {
          checkingValidUsername();
          return;
        }
      }
      Invoke("checkingValidUsername", (float)Config.INTERVAL_INPUT_CHANGE / 1000.0f);
    }

    /// <summary>
    /// A username without spaces is sent for an availability check. The mark is set only for an
    /// unused name, and the reply is ignored if the text has changed since the request.
    /// </summary>
    private void checkingValidUsername() {
      _time = 0;

      if (IsUsername(username)) {
        var attributes = new Dictionary<string, object>();
        attributes.Add("username", username);

        NetworkAPIManager.isUserExists(attributes, (isUserExists) => {
          if ((string)attributes["username"] != username) return;
          if (isUserExists) {
            Debug.Log("dorreRelAuth checkingForValidUsername: user exists");

            usernameWarning.Play("textWarning", -1, 0);
            usernameCheck.SetActive(false);
          } else {
            Debug.Log("dorreRelAuth checkingForValidUsername: user does not exists");
            usernameCheck.SetActive(true);
            usernameWarning.Play("text_invisible", -1, 0);
            checkIfProfileComplete();
          }
        });
      } else {
        usernameCheck.SetActive(false);
      }
    }

    /// <summary>
    /// An alternative to the age field. The toggle sets the same _ageIsCorrect flag that
    /// checkIfProfileComplete reads.
    /// </summary>
    public void checkToggleAge(Toggle toggle) {
      if (toggle.isOn) {
        _ageIsCorrect = true;
        checkIfProfileComplete();
      } else {
        if (_ageIsCorrect) {
          profileContinueButton.GetComponent<Button>().enabled = false;
          profileContinueButton.GetComponent<Animator>().Play("continueButton_Grey");
          _ageIsCorrect = false;
        }
      }
    }

    /// <summary>
    /// Empty text is ignored, and non-numeric text makes Convert.ToInt32 throw a FormatException.
    /// An age of 13 passes; 12 shows the warning and clears the mark if it was set.
    /// </summary>
    public void checkForValidAge(string ageInput) {
      if (ageInput == "") {
        return;
      }
      ageWarning.GetComponent<Animator>().Play("text_invisible", -1, 0);
      profileContinueButton.GetComponent<Animator>().Play("continueButton_instantGrey");
      profileContinueButton.GetComponent<Button>().enabled = false;
      if (Convert.ToInt32(ageInput) >= 13) {
        ageCheck.SetActive(true);
        _ageIsCorrect = true;
        checkIfProfileComplete();
      } else {
        ageWarning.GetComponent<Animator>().Play("textWarning", -1, 0);
        if (_ageIsCorrect) {
          ageCheck.SetActive(false);
          profileContinueButton.GetComponent<Button>().enabled = false;
          profileContinueButton.GetComponent<Animator>().Play("continueButton_Grey");
          _ageIsCorrect = false;
        }
      }
    }

    /// <summary>
    /// Example: country code 44 and number 12345 give _phone "4412345" and a description ending in
    /// "+4412345".
    /// </summary>
    public void updateCountryCode() {
      phoneWarning.SetActive(false);
      _phone = authPhoneCountryCodeField.text + authPhoneInputField.text;
      phoneVerificationDescription.text = "enter verification number sent to: \n+" +
      authPhoneCountryCodeField.text +
      authPhoneInputField.text;
    }

    /// <summary>
    /// Any non-empty number counts as valid. The warning only appears when the field is emptied
    /// after having been valid.
    /// </summary>
    public void checkForValidPhone(string phoneInput) {
      phoneWarning.SetActive(false);
      _phone = authPhoneCountryCodeField.text + authPhoneInputField.text;
      if (phoneInput.Length > 0) {
        phoneVerificationDescription.text = "enter verification number sent to: \n+" +
        authPhoneCountryCodeField.text +
        phoneInput;
        phoneNumberContinueButton.GetComponent<Button>().enabled = true;
        phoneNumberContinueButton.Play("continueButton_Lit");
        phoneWarning.SetActive(false);
        _phoneIsCorrect = true;
      } else {
        if (_phoneIsCorrect) {
          phoneWarning.SetActive(true);
          phoneNumberContinueButton.GetComponent<Button>().enabled = false;
          phoneNumberContinueButton.Play("continueButton_Grey");
          _phoneIsCorrect = false;
        }
      }
    }

    /// <summary>
    /// The login counterpart of updateCountryCode, writing _phoneAuth instead of _phone.
    /// </summary>
    public void updateCountryCodeLogin() {
      phoneLoginWarning.SetActive(false);
      _phoneAuth = authCountryCodeLoginInputField.text + authPhoneLoginInputField.text;
      phoneLoginVerificationDescription.text = "enter verification number sent to: \n+" +
      authCountryCodeLoginInputField.text +
      authPhoneLoginInputField.text;
    }

    /// <summary>
    /// Applies the same rules as checkForValidPhone, but to the login number and its button.
    /// </summary>
    public void checkForValidPhoneLogin(string phoneInput) {
      phoneLoginWarning.SetActive(false);
      _phoneAuth = authCountryCodeLoginInputField.text + authPhoneLoginInputField.text;
      if (phoneInput.Length > 0) {
        phoneLoginVerificationDescription.text = "enter verification number sent to: \n+" +
        authCountryCodeLoginInputField.text +
        phoneInput;
        phoneNumberLoginContinueButton.GetComponent<Button>().enabled = true;
        phoneNumberLoginContinueButton.Play("continueButton_Lit");
        phoneLoginWarning.SetActive(false);
        _phoneLoginIsCorrect = true;
      } else {
        if (_phoneLoginIsCorrect) {
          phoneLoginWarning.SetActive(true);
          phoneNumberLoginContinueButton.GetComponent<Button>().enabled = false;
          phoneNumberLoginContinueButton.Play("continueButton_Grey");
          _phoneLoginIsCorrect = false;
        }
      }
    }

    /// <summary>
    /// Rejects empty text and text containing a space character. Tabs and all other characters
    /// pass.
    /// </summary>
    private bool IsUsername(string username) {
      if (username.Length == 0 || username.Contains(" ")) {
        return false;
      } else {
        return true;
      }
    }

    /// <summary>
    /// _fullName keeps the last valid name. An invalid edit clears the mark but leaves the old
    /// value stored.
    /// </summary>
    public void checkForValidFullName(string fullNameInput) {
      if (IsFullName(fullNameInput)) {
        fullNameCheck.SetActive(true);
        _fullName = fullNameInput;
      } else {
        fullNameCheck.SetActive(false);
      }
      checkIfProfileComplete();
    }

    /// <summary>
    /// The username mark is set only after the server reports the name unused. The button therefore
    /// waits for that reply as well as for a name and an age.
    /// </summary>
    private void checkIfProfileComplete() {
      if (usernameCheck.activeSelf && fullNameCheck.activeSelf && _ageIsCorrect) {
        profileContinueButton.GetComponent<Button>().enabled = true;
        profileContinueButton.GetComponent<Animator>().Play("continueButton_Lit");
        _usernameAndNameEntered = true;
      } else {
        if (_usernameAndNameEntered) {
          profileContinueButton.GetComponent<Button>().enabled = false;
          profileContinueButton.GetComponent<Animator>().Play("continueButton_Grey");
          _usernameAndNameEntered = false;
        }
      }
    }

    /// <summary>
    /// Because of Trim, a name made only of whitespace fails.
    /// </summary>
    private bool IsFullName(string fullName) {
      if (fullName.Length == 0 || fullName.Trim().Length == 0) {
        return false;
      } else {
        return true;
      }
    }

    /// <summary>
    /// Makes page changes nearly instant for half a second. turnOffJump then sets the tween to 0.25
    /// seconds, whatever it was before.
    /// </summary>
    public void activateJumpToPage() {
      uiScreenSwipe.tweenTime = 0.01f;
      Invoke("turnOffJump", 0.5f);
    }

    private void turnOffJump() {
      uiScreenSwipe.tweenTime = 0.25f;
    }

    /// <summary>
    /// Turning the screen off and back on one second later runs OnEnable again on its components.
    /// </summary>
    IEnumerator<float> _reenableScreen(GameObject screen) {
      screen.SetActive(false);
      yield return Timing.WaitForSeconds(1.0f);
      screen.SetActive(true);
    }

    public void onTapGoToFirstUIScreen() {
      Timing.RunCoroutine(_reenableScreen(signUpAuthContent));
      uiScreenSwipe.GoToScreen(0);
    }

    public void onTapBackSignUp() {
      uiScreenSwipe.GoToScreen(0);
    }

    public void onTapBackSignIn() {
      Timing.RunCoroutine(_reenableScreen(signUpAuthContent));
      uiScreenSwipe.GoToScreen(0);
    }

    /// <summary>
    /// A student sign-up returns to page 0 with both content groups re-enabled. A regular sign-up
    /// returns to page 1, re-enabling only the login content.
    /// </summary>
    public void onTapBackEmailSignUp() {
      if (!_isStudentSignUp) {
        Timing.RunCoroutine(_reenableScreen(loginAuthContent));
        uiScreenSwipe.GoToScreen(1);
      } else {
        Timing.RunCoroutine(_reenableScreen(signUpAuthContent));
        Timing.RunCoroutine(_reenableScreen(loginAuthContent));
        uiScreenSwipe.GoToScreen(0);
      }

    }

    public void onTapStudentSignUp() {
      setUIState(UIState.StudentSignUp);
      AnalyticsManager.tapButton("onTapStudentSignUp");
    }

    public void onTapRegularSignUp() {
      setUIState(UIState.SignUp);
    }

    public void onTapRegularLogin() {
      setUIState(UIState.LogIn);
    }

    public void onTapGoToEmailSignUpPage() {
      setUIState(UIState.EmailSignUp);
      AnalyticsManager.tapButton("onTapGoToEmailSignUpPage");
    }

    public void onTapGoToEmailLoginPage() {
      setUIState(UIState.EmailLogin);
      AnalyticsManager.tapButton("onTapGoToEmailLoginPage");
    }

    public void onTapContinueEmail() {
      setUIState(UIState.Password);
    }

    public void onTapContinuePassword() {
      setUIState(UIState.Age);
    }

    public void onTapContinueAge() {
      setUIState(UIState.Profile);
    }

    /// <summary>
    /// setUserProfile moves to the next page before its save request completes.
    /// </summary>
    public void onTapContinueProfile() {
      setUserProfile();
      AnalyticsManager.tapButton("onTapContinueProfile");
    }

    public void onTapSkipPhone() {
      setUIState(UIState.Contacts);
    }

    /// <summary>
    /// Moves to the code page at once. Globals.phone is updated only if the server accepts the
    /// number.
    /// </summary>
    public void onTapContinuePhone() {
      setUIState(UIState.PhoneVerify);
      NetworkAPIManager.setPhone(_phone, (isSuccess) => {
        Globals.phone = _phone;
      }, (error) => {
        Debug.Log("[DorreRelAuth] Error setting phone");
      });
      AnalyticsManager.tapButton("onTapContinuePhone");
    }

    /// <summary>
    /// Unlike the sign-up path, this waits for authPhone to succeed before showing the code page,
    /// with the loading box up in the meantime. On error it stays on the number page.
    /// </summary>
    public void onTapContinueLoginPhone() {
      Debug.Log("DorreRelAuth onTapContinueLoginPhone: " + _phoneAuth);
      loadingBoxAuthCanvas.SetActive(true);
      NetworkAPIManager.authPhone(_phoneAuth, (isSuccess) => {
        loadingBoxAuthCanvas.SetActive(false);
        setUIState(UIState.SMSVerify);
        Globals.phone = _phoneAuth;
      }, (error) => {
        loadingBoxAuthCanvas.SetActive(false);
        Debug.Log("[DorreRelAuth] Error setting phone");
      });
      AnalyticsManager.tapButton("onTapContinueLoginPhone");
    }

    /// <summary>
    /// Resends using the stored sign-up number. The UI does not change either way.
    /// </summary>
    public void onTapSendCodeAgain() {
      NetworkAPIManager.setPhone(_phone, (isSuccess) => {
        Globals.phone = _phone;
      }, (error) => {
        Debug.Log("[DorreRelAuth] Error setting phone");
      });
    }

    public void onTapSendLoginCodeAgain() {
      NetworkAPIManager.authPhone(_phoneAuth, (isSuccess) => {
        Globals.phone = _phoneAuth;
      }, (error) => {
        Debug.Log("[DorreRelAuth] Error setting phone");
      });
    }

    /// <summary>
    /// Runs on each change. The request goes out once the code reaches four characters, which the
    /// PhoneVerify state also sets as the field's limit.
    /// </summary>
    public void checkForValidCode(string codeInput) {
      verifyCodeWarning.Play("text_invisible");
      if (codeInput.Length < 4) {
        return;
      }

      loadingBoxAuthCanvas.SetActive(true);
      NetworkAPIManager.verifyPhone(codeInput, (isSuccess) => {
        loadingBoxAuthCanvas.SetActive(false);
        setUIState(UIState.Contacts);
        AnalyticsManager.tapButton("checkForValidCodeSuccess");
      }, (error) => {
        loadingBoxAuthCanvas.SetActive(false);
        Debug.Log("[DorreRelAuth] Error verifying phone");
        verifyCodeWarning.Play("textWarning");
        AnalyticsManager.tapButton("checkForValidCodeError");
      });
    }

    /// <summary>
    /// Login codes need six characters. After connectPhone succeeds, the user is fetched again. A
    /// missing name or username sends them to the profile page of the SMS flow; otherwise they go
    /// straight to Authenticated.
    /// </summary>
    public void checkForValidLoginSMSCode(string codeInput) {
      verifyCodeLoginWarning.Play("text_invisible");
      if (codeInput.Length < 6) {
        return;
      }

      loadingBoxAuthCanvas.SetActive(true);

      AuthenticationManager.instance.connectPhone(_phoneAuth, codeInput, (user) => {
        // setUserProfile later reads this flag and shortens the page tween when leaving the
        // profile page.
        Globals.isAuthPhone = true;

        var attributes = new Dictionary<string, object>();
        attributes.Add("userId", Globals.user.userId);
        NetworkAPIManager.getUser(attributes, (userOut) => {
          loadingBoxAuthCanvas.SetActive(false);
          if (userOut.name == "" || userOut.username == "") {
            activateJumpToPage();
            smsLogInScreenSwipe.GoToScreen(3);
            setUIState(UIState.Profile);
          } else {
            setUIState(UIState.Authenticated);
          }
        }, (error) => {
          loadingBoxAuthCanvas.SetActive(false);
          invalidCodeWarning.Play("codewarning_animation", -1, 0);
          Debug.Log("[DorreRelAuth] checkForValidLoginSMSCode error");
        });
      }, (error) => {
        loadingBoxAuthCanvas.SetActive(false);
        Debug.Log("[DorreRelAuth] Error verifying phone");
        // A rejected code greys and disables the verify button as well as showing the warning.
        verifyPhoneLoginContinueButton.GetComponent<Button>().enabled = false;
        verifyCodeLoginWarning.Play("textWarning");
        verifyPhoneLoginContinueButton.Play("continueButton_Grey");
      });
    }

    public void onTapSkipContacts() {
      setUIState(UIState.Permissions);
    }

    /// <summary>
    /// Leaves the permissions page and resets the notifications indicator, setting its filled
    /// circle's alpha to 0 so it is fully transparent.
    /// </summary>
    public void onTapNextPermissions() {
      setUIState(UIState.Authenticated);
      _permissionsController.onPermissionsPage = false;
      _permissionsController.notificationsCircle.Play("notifications_init");
      _permissionsController.notificationsCircle.transform.Find("circle_filled")
        .GetComponent<RawImage>().color = new Color32(255, 255, 255, 0);
      AnalyticsManager.tapButton("onTapNextPermissions");
    }

    /// <summary>
    /// Waits 0.2 seconds before focusing the field.
    /// </summary>
    IEnumerator<float> _selectField(TMP_InputField inputField) {
      yield return Timing.WaitForSeconds(0.2f);
      inputField.Select();
    }

    /// <summary>
    /// The sign-up call and, for a school address, the verification-email request run side by side.
    /// For school addresses, requestEmail's callbacks hide the loading box. For other addresses,
    /// onSignUpEmailSuccess hides it, and onEmailError does so on failure.
    /// </summary>
    public void onTapSignUp() {
      setStatus("");
      var email = authEmailInputField.text;
      _email = email;
      var password = authPasswordField.text;

      AuthenticationManager.instance.signUpWithEmail(email, password, onSignUpEmailSuccess, onEmailError);

      loadingBoxAuthCanvas.SetActive(true);
      //check if an edu email
      if (isEduEmail(authEmailInputField.text)) {
        NetworkAPIManager.requestEmail(email, (isSuccess) => {
          loadingBoxAuthCanvas.SetActive(false);
          setUIState(UIState.VerifyEmail);
        }, (error) => {
          loadingBoxAuthCanvas.SetActive(false);
          Debug.Log("[DorreRelAuth] email: " + email);
          Debug.Log("[DorreRelAuth] requestEmail Error");
          // If the verification email cannot be sent, the user skips verification and goes to the
          // profile page.
          setUIState(UIState.Profile);
        });
      }
      AnalyticsManager.tapButton("onTapContinueSignUpEmail");
    }

    private bool isEduEmail(string email) {
      return email.IndexOf(".edu") != -1;
    }

    /// <summary>
    /// Needs at least 4 characters, and checks the code against the address stored at sign-up.
    /// </summary>
    public void checkForValidEmailVerificationCode(string emailCode) {
      if (emailCode.Length < 4) {
        return;
      }

      loadingBoxAuthCanvas.SetActive(true);
      NetworkAPIManager.verifyEmail(_email, emailCode, (isSuccess) => {
        loadingBoxAuthCanvas.SetActive(false);
        setUIState(UIState.Profile);
        AnalyticsManager.tapButton("checkForValidEmailVerificationCodeSuccess");
      }, (error) => {
        loadingBoxAuthCanvas.SetActive(false);
        Debug.Log("[DorreRelAuth] Error verifying edu email");
        verifyEmailErrorWarning.Play("textWarning");
        AnalyticsManager.tapButton("checkForValidEmailVerificationCodeError");
      });
    }

    /// <summary>
    /// Returns to whichever email page the user came from, based on _isStudentSignUp.
    /// </summary>
    public void onTapBackEmailVerificationPage() {
      if (_isStudentSignUp) {
        setUIState(UIState.StudentSignUp);
      } else {
        setUIState(UIState.EmailSignUp);
      }
    }

    public void onTapSignInEmail() {
      if (_pressedEmailSignIn) {
        return;
      }

      setStatus("");
      // Only the login email is lower-cased; the password is sent exactly as typed.
      var email = usernameLoginInputField.text.ToLower();
      var password = passwordLoginInputField.text;
      loadingBoxAuthCanvas.SetActive(true);
      AuthenticationManager.instance.signInWithEmail(email, password, onSignInEmailSuccess, onLoginError);
      _pressedEmailSignIn = true;
      AnalyticsManager.tapButton("onTapEmailSignIn");
    }

    /**
     * Deletes the cached session details and switches back to AuthPage.
     */
    public void onTapSignOut() {
      // The splash is turned off and the stored session cleared before the SignOut state resets
      // the flags and pages.
      GamesController.instance.turnSplashScreenInactive();
      AuthenticationManager.signOut();
      setUIState(UIState.SignOut);
    }

    #region Emails

    /// <summary>
    /// For school addresses the loading box stays up, because requestEmail's callbacks own it and
    /// move to VerifyEmail. Other addresses go straight to the profile page. The Age state set
    /// first has no visible effect.
    /// </summary>
    private void onSignUpEmailSuccess(User userIn) {
      setStatus("Signed up.  userId: " + userIn.userId);
      setUIState(UIState.Age);
      if (!isEduEmail(_email)) {
        loadingBoxAuthCanvas.SetActive(false);
        setUIState(UIState.Profile);
      }
    }

    private void onSignInEmailSuccess(User userIn) {
      loadingBoxAuthCanvas.SetActive(false);
      setStatus("Signed in.  userId: " + userIn.userId);
      setUIState(UIState.Authenticated);
      _pressedEmailSignIn = false;
    }

    private void onEmailError(string error) {
      loadingBoxAuthCanvas.SetActive(false);
      setStatus(error);
    }

    private void onLoginError(string error) {
      loadingBoxAuthCanvas.SetActive(false);
      setStatus(error);
      incorrectUsernamePasswordWarning.Play("incorrect_animateIn", -1, 0);
      // Clears the double-tap guard so the user can try again.
      _pressedEmailSignIn = false; 
    }

    #endregion

    public void onTapFacebook() {
      AnalyticsManager.tapButton("facebookSignIn");
      setStatus("");
    }

    public void showConnectLoadingScreen(bool isShow, float delay = 0) {
      Timing.RunCoroutine(_showingconnectLoadingScreen(isShow, delay));
    }

    /// <summary>
    /// Shows or hides the connect screen after the given delay in seconds.
    /// </summary>
    IEnumerator<float> _showingconnectLoadingScreen(bool isShow, float delay = 0) {
      yield return Timing.WaitForSeconds(delay);
      connectLoadingScreen.SetActive(isShow);
    }

    /// <summary>
    /// Routes by what the server already holds. With no name, it prefills the full name from the
    /// connected account and opens the profile page. With a name but no username, it opens the
    /// profile page. With both, it goes to Authenticated and hides the loading screen 2.5 seconds
    /// later.
    /// </summary>
    private void onConnectFBSuccess(User user) {
      setStatus("Connected with Facebook.  userId: " + user.userId);

      var attributes = new Dictionary<string, object>();
      attributes.Add("userId", Globals.user.userId);
      NetworkAPIManager.getUser(attributes, (userOut) => {
        if (userOut.name == "") {
          authFullNameInputField.text = user.name;
          activateJumpToPage();
          setUIState(UIState.Profile);
        } else {
          if (userOut.username == "") {
            setUIState(UIState.Profile);
          } else {
            setUIState(UIState.Authenticated);
            showConnectLoadingScreen(false, 2.5f);
          }
        }
      }, (error) => {
        // A failed user fetch only hides the loading screen and leaves the current page unchanged.
        showConnectLoadingScreen(false, 0.0f);
      });
    }

    private void onConnectFBError(string error) {
      setStatus(error);
      connectLoadingScreen.SetActive(false);
    }

    public void onTapShowTermsOfCondition() {
      Application.OpenURL("https://company.example/termsofservice/");
    }

    public void onTapShowPrivacyPolicy() {
      Application.OpenURL("https://company.example/privacy/");
    }

    public void onTapShowContacts() {
      contactsList.SetActive(true);
      Timing.RunCoroutine(_showingContacts());
    }

    /// <summary>
    /// Only sends the analytics event, one frame plus half a second after the list is shown.
    /// </summary>
    private IEnumerator<float> _showingContacts() {
      yield return Timing.WaitForOneFrame;
      yield return Timing.WaitForSeconds(0.5f);
      AnalyticsManager.tapButton("onTapShowContacts");
    }

    public void onTapSkipContactsWithoutAddingFriends() {
      AnalyticsManager.tapButton("onTapSkipContactsWithoutAddingFriends");
    }

    public void goToPlayYasWebsite() {
      Application.OpenURL("https://product.example/");
    }

    #endregion

    /// <summary>
    /// Central state switch. Some cases call it again: CheckVersion goes to Start, Start to Auth or
    /// Authenticated, and SignOut to Auth. The uiScreenSwipe pages used here are 0 first, 1
    /// sign-up, 2 log-in, 3 email sign-up, 4 profile, 5 phone, 6 phone code, 7 contacts and 8
    /// permissions.
    /// </summary>
    private void setUIState(UIState uiState) {
      switch (uiState) {
        case UIState.CheckAppleSignIn:
        Debug.Log("[DorreRelAuth] device.isIOS: " + Device.isiOS());
        // The Apple sign-up and sign-in buttons are shown only on iOS.
        appleSignUpButton.SetActive(Device.isiOS());
        appleSignInButton.SetActive(Device.isiOS());
        break;
        case UIState.CheckVersion:
        Debug.Log("[DorreRelAuth] devicePlatform: " + Device.GetDevicePlatform() + " Application.version: " + Application.version);
        NetworkAPIManager.getConfig(Device.GetDevicePlatform(), (appVersion) => {
          Debug.Log("[DorreRelAuth] appVersion: " + appVersion + " Application.version: " + Application.version);
          // A positive result means the server's version is newer than the running build. The
          // update warning is then shown and the flow stops without reaching Start. A failed
          // config request does not block the user.
          if (compareVersions(appVersion, Application.version) > 0) {
            Debug.Log("NEED TO UPDATE");
            updateVersionWarningGroup.SetActive(true);
          } else {
            Debug.Log("[DorreRelAuth] checkversion start");
            setUIState(UIState.Start);
          }
          checkedVersion = true;
        }, (onError) => {
          Debug.Log("[DorreRelAuth] checkversion onError");
          setUIState(UIState.Start);
          checkedVersion = true;
        });
        break;
        case UIState.Start:
        // With a stored session the user is loaded, and a profile missing its username or name
        // resumes at Auth. Without a session, the frame-rate change is delayed by one second.
        if (Globals.isUserSession()) {
          AuthenticationManager.loadUser((isSuccess) => {
            if (Globals.user.username == "" || Globals.user.name == "") {
              Debug.Log("DorreRelAuth loadUser auth");
              setUIState(UIState.Auth);
              canTapInputFields = true;
            } else {
              Debug.Log("DorreRelAuth loadUser authenticated");
              setUIState(UIState.Authenticated);
            }


            Debug.Log("DorreRelAuth loadUser");
            // The profile properties are sent to analytics whichever branch ran above.
            AnalyticsManager.setUserProperty("friends", Globals.user.friends.ToString());
            AnalyticsManager.setUserProperty("age", Globals.user.age.ToString());
            AnalyticsManager.setUserProperty("ageTimeStamp", Globals.user.ageTimeStamp);
            loadedUser = true;
          },
          (error) => {
            // A load failure only shows the internet warning. loadedUser stays false and no page
            // is shown.
            Debug.Log("warning no interent");
            UIWarningController.instance.enableInternetWarning(true);
          });
        } else {
          Invoke("setFPSTo60", 1.0f);
          setUIState(UIState.Auth);
          canTapInputFields = true;
        }
        break;
        case UIState.StudentSignUp:
        // Shares page 3 with EmailSignUp, swapping in the student description and placeholder.
        // Both content groups are re-enabled after one second.
        _isStudentSignUp = true;
        Timing.RunCoroutine(_reenableScreen(signUpAuthContent));
        Timing.RunCoroutine(_reenableScreen(loginAuthContent));
        emailVerificationPage.SetActive(false);
        loginDescription.SetActive(false);
        studentsDescription.SetActive(true);
        uiScreenSwipe.GoToScreen(3);
        Timing.RunCoroutine(_selectField(authEmailInputField));
        signUpEmailPlaceholderText.text = "School Email Address";
        break;
        case UIState.SignUp:
        _isStudentSignUp = false;
        uiScreenSwipe.GoToScreen(1);
        break;
        case UIState.LogIn:
        _isStudentSignUp = false;
        Timing.RunCoroutine(_reenableScreen(signUpAuthContent));
        uiScreenSwipe.GoToScreen(2);
        break;
        case UIState.EmailLogin:
        forgotPasswordScreen.SetActive(false);
        forgetPasswordNewPasswordScreen.SetActive(false);
        logInScreenSwipe.GoToScreen(1);
        Timing.RunCoroutine(_selectField(usernameLoginInputField));
        break;
        case UIState.ForgotPassword:
        forgotPasswordScreen.SetActive(true);
        break;
        case UIState.ResetPassword:
        forgotPasswordScreen.SetActive(false);
        forgetPasswordNewPasswordScreen.SetActive(true);
        break;
        case UIState.SMSLogin:
        // The SMS pages advance relative to the current page, so SMSLogin and SMSVerify must be
        // entered in order from the first SMS page. The country code is prefilled with "1".
        smsLogInScreenSwipe.GoToNextScreen();
        authCountryCodeLoginInputField.text = "1";
        Timing.RunCoroutine(_selectField(authPhoneLoginInputField));
        break;
        case UIState.SMSVerify:
        smsLogInScreenSwipe.GoToNextScreen();
        Timing.RunCoroutine(_selectField(authPhoneLoginVerifyInputField));
        break;
        case UIState.EmailSignUp:
        emailVerificationPage.SetActive(false);
        studentsDescription.SetActive(false);
        loginDescription.SetActive(true);
        uiScreenSwipe.GoToScreen(3);
        Timing.RunCoroutine(_selectField(authEmailInputField));
        signUpEmailPlaceholderText.text = "Email Address";
        break;
        case UIState.VerifyEmail:
        emailVerificationPage.SetActive(true);
        // Selected immediately, rather than through the delayed _selectField.
        emailVerificationInputField.Select();

        break;
        case UIState.Profile:
        emailVerificationPage.SetActive(false);
        uiScreenSwipe.GoToScreen(4);
        Timing.RunCoroutine(_selectField(authUsernameInputField));
        break;
        case UIState.Phone:
        uiScreenSwipe.GoToScreen(5);
        authPhoneCountryCodeField.text = "1";
        Timing.RunCoroutine(_selectField(authPhoneInputField));
        break;
        case UIState.PhoneVerify:
        uiScreenSwipe.GoToScreen(6);
        Timing.RunCoroutine(_selectField(authPhoneVerifyInputField));
        // A limit of four matches checkForValidCode's minimum, so the verify request fires on the
        // fourth digit.
        authPhoneVerifyInputField.characterLimit = 4;
        break;
        case UIState.Contacts:
        uiScreenSwipe.GoToScreen(7);
        break;
        case UIState.Permissions:
        uiScreenSwipe.GoToScreen(8);
        _permissionsController.onPermissionsPage = true;
        // Marks the push request as started when the permissions page opens.
        Settings.setisRequestPushInit(true);
        break;
        case UIState.SignOut:
        _isStudentSignUp = false;
        // Resets the flags and sets Auth first, then leaves the channel, returns all three swipers
        // to page 0 and restores the toolbar.
        isAuthenticated = false;
        Globals.isConnecting = false;
        setUIState(UIState.Auth);

        _dorreRelRoom.leaveChannel(true);
        uiScreenSwipe.GoToScreen(0);
        logInScreenSwipe.GoToScreen(0);
        smsLogInScreenSwipe.GoToScreen(0);
        resetToolbarToDefault();
        break;
        case UIState.Auth:
        SplashScreenController.instance.showCircleSplashScreen();
        lobbyCanvas.SetActive(false);
        authView.SetActive(true);
        // The onboarding panel keeps showing until the stored flag says it has been seen.
        if (!getIsTriplePanelShown()) {
          triplePanelOnboarding.SetActive(true);
        }
        break;
        case UIState.Authenticated:
        // Sets the analytics identity first, drops the frame rate to 30, swaps the auth view for
        // the lobby and clears the inputs. It then starts loading and fetches the user again.
        initBanuba = false;
        isAuthenticated = true;

        // init Amplitude with userId
        setBranchCustomIdentity();
        UIUtils.setFPSto30();
        authView.SetActive(false);
        lobbyCanvas.SetActive(true);
        SplashScreenController.instance.showCircleSplashScreen();
        clearInputFields();
        loadAgoraCameraAndRooms();
          var attributes = new Dictionary<string, object>();
          attributes.Add("userId", Globals.user.userId);
          NetworkAPIManager.getUser(attributes, (user) => {
            Debug.Log("DorreRelAuth Authenticated user: " + user.stringify());
            // Replaces Globals.user with the fetched copy and carries the previous session value
            // onto the new object. An empty userId in the reply leaves Globals.user unchanged.
            if (user.userId != "") {
              string session = Globals.user.session;
              Globals.user = new User(user);
              Globals.user.session = session;
              UIProfileController.instance.fillInProfile();
            }
          }, (error) => {
            Debug.Log("DorreRelAuth Authenticated user error");
          });
        checkInvites();
        Settings.getIsPushInit();
        break;
        case UIState.Intro:
        break;
        case UIState.Password:
        break;
        case UIState.Age:
        break;
      }
    }

    /// <summary>
    /// Compares dot-separated versions part by part as integers, treating missing parts as 0. For
    /// example, "1.10.0" against "1.9" gives 10 over 9, a positive result, and "1.2" against
    /// "1.2.0" gives 0. If any part is not an integer, it falls back to a culture-sensitive
    /// String.Compare of the whole strings.
    /// </summary>
    private static int compareVersions(string a, string b) {
      string[] pa = a.Split('.');
      string[] pb = b.Split('.');
      int count = Math.Max(pa.Length, pb.Length);
      for (int i = 0; i < count; i++) {
        int x = 0;
        int y = 0;
        if ((i < pa.Length && !int.TryParse(pa[i], out x)) || (i < pb.Length && !int.TryParse(pb[i], out y))) {
          return String.Compare(a, b);
        }
        if (x != y) {
          return x.CompareTo(y);
        }
      }
      return 0;
    }

    /// <summary>
    /// Sets the analytics user id and attaches the analytics device id and the user id as request
    /// metadata on the linking SDK.
    /// </summary>
    private void setBranchCustomIdentity() {
      Amplitude.Instance.setUserId(Globals.user.userId);
      Branch.setRequestMetadata("$amplitude_device_id", Amplitude.Instance.getDeviceId());
      Branch.setRequestMetadata("$amplitude_user_id", Globals.user.userId);
      Debug.Log("DorreRelAuth setBranchCustomIdentity");
    }

    /// <summary>
    /// Shows the auth view, waits one frame, and then jumps the swipers with the fast tween before
    /// opening the permissions page.
    /// </summary>
    IEnumerator<float> _goToPermissionsPage() {
      SplashScreenController.instance.showCircleSplashScreen();
      authView.SetActive(true);
      yield return Timing.WaitForOneFrame;
      activateJumpToPage();
      logInScreenSwipe.GoToScreen(2);
      smsLogInScreenSwipe.GoToScreen(3);
      setUIState(UIState.Permissions);
    }

    private void loadAgoraCameraAndRooms() {
      Timing.RunCoroutine(_loadingAgoraCameraAndRooms());
    }

    /// <summary>
    /// The steps are spaced by frame yields. A one-second wait comes before the second status text,
    /// joinSelfieCam and RoomsManager.init.
    /// </summary>
    IEnumerator<float> _loadingAgoraCameraAndRooms() {
      DorreRelRoom.instance.loadSplash();
      yield return Timing.WaitForOneFrame;
      updateSplashScreenStatsText("Wait. Wait.");
      yield return Timing.WaitForOneFrame;
      DorreRelRoom.instance.loadEngine();
      yield return Timing.WaitForOneFrame;
      yield return Timing.WaitForSeconds(1.0f);
      updateSplashScreenStatsText("Starting up");
      DorreRelRoom.instance.joinSelfieCam();
      RoomsManager.instance.init();
    }

    public void updateSplashScreenStatsText(string status) {
      Timing.RunCoroutine(_updateSplashScreenText(status));
    }

    /// <summary>
    /// Sets the splash status text one frame after the call.
    /// </summary>
    IEnumerator<float> _updateSplashScreenText(string status) {
      yield return Timing.WaitForOneFrame;
      SplashScreenController.instance.setLoadingScreenStatus(status);
    }

    /// <summary>
    /// A count above zero shows the dot with the number, and zero hides the dot. An error leaves
    /// both unchanged.
    /// </summary>
    private void checkInvites() {
      NetworkAPIManager.getInvites((users) => {
        if (users.Count > 0) {
          notificationDot.SetActive(true);
          numberOfInvites.text = users.Count.ToString();
        } else {
          notificationDot.SetActive(false);
        }
      }, (error) => {
        Debug.Log("error showing invites");
      });
    }

    public void loadFriendsList() {
      _uiLobbyController.loadFriendsThenShow();
    }

    /// <summary>
    /// Only writes the message to the log.
    /// </summary>
    private void setStatus(string statusMessage) {
      Debug.Log(statusMessage);
    }

    /// <summary>
    /// Clears the text fields only. The check marks, validity flags and country-code fields are
    /// left as they were.
    /// </summary>
    private void clearInputFields() {
      authEmailInputField.text = "";
      authPasswordField.text = "";
      authUsernameInputField.text = "";
      authAgeInputField.text = "";
      authFullNameInputField.text = "";
      authPhoneInputField.text = "";
      authPhoneVerifyInputField.text = "";
      authPhoneLoginInputField.text = "";
      authPhoneLoginVerifyInputField.text = "";
      usernameLoginInputField.text = "";
      passwordLoginInputField.text = "";
      forgotPasswordEmailInputField.text = "";
      forgotPasswordCodeInputField.text = "";
      forgotPasswordNewPasswordInputField.text = "";
    }

    /// <summary>
    /// A missing key reads as 0, so the onboarding panel shows until setIsTriplePanelShown(true) is
    /// called.
    /// </summary>
    bool getIsTriplePanelShown() {
      if (PlayerPrefs.GetInt("isTriplePanelShown") == 1) {
        return true;
      } else {
        return false;
      }
    }

    public void setIsTriplePanelShown(bool isShown) {
      if (isShown) {
        PlayerPrefs.SetInt("isTriplePanelShown", 1);
      } else {
        PlayerPrefs.SetInt("isTriplePanelShown", 0);
      }
    }

    #endregion

    /// <summary>
    /// Signs up with fixed credentials and only logs the outcome.
    /// </summary>
    public void testSignUpWithEmail() {
      AuthenticationManager.instance.signUpWithEmail("tester@company.example", "TEST_PASSWORD", (user) => {
        Debug.Log("sign up successful with email");
      }, (error) => {
        Debug.Log("sign up with email error: " + error);
      });
    }

    //Set the user's profile data
    public void setUserProfile() {
      // Desktop builds go straight to Authenticated, and mobile continues to contacts. The page
      // changes before the save, so a save error only plays the warning on whatever page is now
      // shown.
      if (Device.isWin() || Device.isOSX()) {
        setUIState(UIState.Authenticated);
      } else if (Globals.isAuthPhone) {
        // move extra screen
        activateJumpToPage();
        setUIState(UIState.Contacts);
      } else {
        setUIState(UIState.Contacts);
      }

      var attributes = new Dictionary<string, object>();
      attributes.Add("userId", Globals.user.userId);
      attributes.Add("username", authUsernameInputField.text.ToLower());
      attributes.Add("age", authAgeInputField.text);
      // The timestamp is UTC in the round-trip "o" format.
      attributes.Add("ageTimeStamp", DateTime.UtcNow.ToString("o"));
      attributes.Add("name", authFullNameInputField.text);
      NetworkAPIManager.setUser(attributes, (user) => {
        Debug.Log("setUser: success");
      }, (error) => {
        usernameWarning.GetComponent<Animator>().Play("username_warning", -1, 0);
        Debug.Log("error: " + error);
      });
    }

    
    public void disconnect () {
      Timing.RunCoroutine(_disconnecting());
    }


    /// <summary>
    /// Waits one frame plus one second, then disconnects.
    /// </summary>
    IEnumerator<float> _disconnecting () {
      yield return Timing.WaitForOneFrame;
      yield return Timing.WaitForSeconds(1.0f);
      NetworkAPIManager.disconnect();
    }

    /// <summary>
    /// Anchors the toolbar to the bottom edge, stretched horizontally, with a centred pivot, 100
    /// units up.
    /// </summary>
    private void resetToolbarToDefault() {
      toolbar.anchorMin = new Vector2(0, 0);
      toolbar.anchorMax = new Vector2(1, 0);
      toolbar.pivot = new Vector2(0.5f, 0.5f);
      toolbar.anchoredPosition = new Vector2(0f, 100f);
    }

    private void OnApplicationFocus(bool focus) {
      if (focus) { // just became focused
        // Deselection happens only when focus returns, and only if a field had been tapped.
        if (_selectedInputField) {
          deselectInputField();
        }
      }
    }

    void OnApplicationPause(bool pauseStatus) {
      if (pauseStatus) {
        // app has been paused --> send out session duration
        int secondsUsed = TimeUtil.SecondsElapsedInInt(_startTime);
        Debug.Log("[DorreRelAuth] sessionTime: " + secondsUsed);
        // Durations of 600000 seconds or more are not sent.
        if (secondsUsed < 600000) {
          AnalyticsManager.sendAppSession(secondsUsed);
        }
      } else {
        // app has just been resumed
        _startTime = TimeUtil.Current();
      }
    }
    void OnApplicationQuit() {
      // app has been exited --> send out session duration
      int secondsUsed = TimeUtil.SecondsElapsedInInt(_startTime);
      Debug.Log("[DorreRelAuth] sessionTime: " + secondsUsed);
      // The same limit as on pause: durations of 600000 seconds or more are not sent.
      if (secondsUsed < 600000) {
        AnalyticsManager.sendAppSession(secondsUsed);
      }
    }
  }
}
