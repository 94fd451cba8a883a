/*
 * Runs the app's first scene through Start, which boots a fresh app on each construction with a
 * new temporary data folder unless one is passed in. Each test sends commands with Do and polls
 * queries with WaitFor, reading screen state back as strings such as "True" and "False". The class
 * joins the PlayerLoop collection, which turns off parallel runs, because every Start resets and
 * drives the same static player loop. A second Start given an earlier one's Data folder picks up
 * whatever the first one saved.
 */
using System.IO;
using DorreRel;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The first jobs of the start: boot and the version check, sign-up, sign-in, the resumed session, settings.
    [Collection("PlayerLoop")]
    public class StartTests
    {
        /// <summary>
        /// Fills and submits the sign-up form, then returns before any reply arrives, so each
        /// caller waits for the main menu or a warning itself.
        /// </summary>
        static Start SignUp(string email, string password = "secret123", string discord = "ann#1234")
        {
            var start = new Start("TeltaBex");
            // The form is only typed into once the splash screen has gone, and the test fails if
            // it is still up after the default five seconds.
            Assert.Equal("False", start.WaitFor("? TalmeRixAuth.splashScreenCanvas", "False"));
            start.Do("TalmeRixAuth.onTapShowSignUp()");
            start.Do("TalmeRixAuth.signUpEmailInputField = " + email);
            start.Do("TalmeRixAuth.signUpPasswordInputField = " + password);
            start.Do("TalmeRixAuth.signUpDiscordInputField = " + discord);
            start.Do("TalmeRixAuth.onTapEmailSignUp()");
            return start;
        }

        [Fact]
        public void BootGoesToSignInUnlessTheServerHasANewerBuild()
        {
            var start = new Start("TeltaBex");
            Assert.Equal("True", start.WaitFor("? UIDndGameController.authGroup", "True"));
            Assert.Equal("False", start.Do("? TalmeRixAuth.updateVersionWarningGroup"));
            Assert.Equal("False", start.Do("? UIDndSetUpCameraController.setUpCameraCanvas"));

            // appVersion is written to STUB_APP_VERSION before the scene loads; with "99" the
            // update warning must show and the splash screen must still be up half a second later.
            start = new Start("TeltaBex", appVersion: "99");
            Assert.Equal("True", start.WaitFor("? TalmeRixAuth.updateVersionWarningGroup", "True"));
            start.Wait(0.5f);
            Assert.Equal("True", start.Do("? TalmeRixAuth.splashScreenCanvas"));
        }

        [Fact]
        public void SignUpShowsTheMainMenuAndSavesTheDiscordName()
        {
            Start start = SignUp("signup@example.com");
            Assert.Equal("True", start.WaitFor("? UIDndGameController.mainMenu", "True"));
            // The name is saved by a request of its own after the sign-up; the window reads it each time it opens.
            string discord = "";
            // Five one-second tries, each reopening the window so that the field is read again.
            for (int i = 0; i < 5 && discord != "ann#1234"; i++)
            {
                start.Do("UIDndGameController.showingSettingsWindow(true)");
                discord = start.WaitFor("? TalmeRixAuth.settingsDiscordInputField", "ann#1234", 1);
            }
            Assert.Equal("ann#1234", discord);
        }

        [Theory]
        [InlineData("not-an-email", "secret123", "invalid email")]
        [InlineData("short@example.com", "abc", "password must have at least 6 characters")]
        public void ABadSignUpShowsTheWarning(string email, string password, string warning)
        {
            Start start = SignUp(email, password);
            Assert.Equal(warning, start.WaitFor("? TalmeRixAuth.signUpWarning.text", warning));
            Assert.Equal("True", start.Do("? TalmeRixAuth.signUpWarning.gameObject"));
            Assert.Equal("False", start.Do("? UIDndGameController.mainMenu"));
            // Changing the password must hide the warning at once, with no new tap.
            start.Do("TalmeRixAuth.signUpPasswordInputField = secret1234");
            Assert.Equal("False", start.Do("? TalmeRixAuth.signUpWarning.gameObject"));
        }

        [Fact]
        public void SignInAndResumeTheSessionOrShowTheIncorrectSignInWarning()
        {
            Start start = SignUp("signin@example.com");
            start.WaitFor("? UIDndGameController.mainMenu", "True");
            start.Do("UIDndGameController.onTapSignOut()");
            Assert.Equal("True", start.Do("? UIDndGameController.authGroup"));

            start.Do("TalmeRixAuth.signInEmailInputField = signin@example.com");
            start.Do("TalmeRixAuth.signInPasswordField = wrong-password");
            start.Do("TalmeRixAuth.onTapEmailSignIn()");
            Assert.Equal("True", start.WaitFor("? TalmeRixAuth.incorrectSignInWarning", "True"));

            start.Do("TalmeRixAuth.signInPasswordField = secret123");
            // Fixing the password clears the warning before the next sign-in is tapped.
            Assert.Equal("False", start.Do("? TalmeRixAuth.incorrectSignInWarning"));
            start.Do("TalmeRixAuth.onTapEmailSignIn()");
            Assert.Equal("True", start.WaitFor("? UIDndGameController.mainMenu", "True"));

            // Passing the first start's data folder acts as a relaunch, which must go straight to
            // the main menu without signing in again.
            var again = new Start("TeltaBex", start.Data);
            Assert.Equal("True", again.WaitFor("? UIDndGameController.mainMenu", "True"));
            Assert.Equal("False", again.Do("? UIDndGameController.authGroup"));
        }

        [Fact]
        public void SettingsKeepTheDiscordNameAndWindowModeEraseDataAndQuit()
        {
            Start start = SignUp("settings@example.com");
            start.WaitFor("? UIDndGameController.mainMenu", "True");
            // The wait gives the sign-up's own Discord save time to settle before bob#42 is set.
            start.Wait(1);
            start.Do("TalmeRixAuth.settingsDiscordInputField = bob#42");
            start.Do("TalmeRixAuth.onChangeDiscordUsername()");
            start.Wait(0.5f);
            // Emptying the field before reopening the window shows that bob#42 is read back from
            // what was saved.
            start.Do("TalmeRixAuth.settingsDiscordInputField = ");
            start.Do("UIDndGameController.showingSettingsWindow(true)");
            Assert.Equal("bob#42", start.WaitFor("? TalmeRixAuth.settingsDiscordInputField", "bob#42"));

            start.Do("UIDndGameController.settingsWindowModeToggle = true");
            start.Do("UIDndGameController.onTapWindowedModeSetting()");
            Assert.Equal(1, PlayerPrefs.GetInt("_checkWindowedMode"));

            // A saved character makes the erase check meaningful: afterwards no ES3 key and
            // neither PlayerPrefs key may remain.
            ES3.Save("_savedCharacters", new[] { "sheet" });
            start.Do("UIDndGameController.onTapEraseAllData()");
            Assert.False(PlayerPrefs.HasKey("_checkWindowedMode"));
            Assert.False(PlayerPrefs.HasKey("userId"));
            Assert.Empty(ES3.GetKeys());
            Assert.Equal("True", start.Do("? UIDndGameController.authGroup"));

            bool quitting = false;
            // The handler is subscribed before quitting, and the loop runs up to three seconds for
            // the quit to take effect.
            Application.quitting += () => quitting = true;
            start.Do("UIDndGameController.onTapConfirmQuitApp()");
            PlayerLoop.RunUntil(() => PlayerLoop.HasQuit, 3);
            Assert.True(quitting);
        }
    }
}
