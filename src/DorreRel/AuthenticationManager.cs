/*
 * Tracks sign-in state in three places: the session in PlayerPrefs, an "isAuthenticated" flag
 * stored as 1 or 0, and the current user in Globals.user. Email and phone sign-in both call
 * NetworkAPIManager.connectUser. On success they set the flag, replace Globals.user and save the
 * session; on failure they clear the flag. init reconnects a stored session at startup, and
 * loadUser refreshes Globals.user from the server. signOut resets the flag, the stored session,
 * the friends state and the socket connection. Instance methods are reached through a lazily
 * created singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DorreRel
{
    public class AuthenticationManager
    {
        private static AuthenticationManager _instance;

        Delegate.UserDelegate _onSuccess;
        Delegate.ErrorDelegate _onError;
        

        /// <summary>
        /// The instance is created on first access and reused after that.
        /// </summary>
        public static AuthenticationManager instance
        {
            get
            {
                if (_instance == null) {
                    _instance = new AuthenticationManager();
                }
                return _instance;
            }
        }

        public static void loadUserSession() {
            Settings.loadUserSession();
            Debug.Log("[AuthenticationManager] loadUserSession userId: " + Globals.user.userId);
        }

        public static void saveUserSession() {
            Settings.saveUserSession();
        }

        public static void clearUserSession() {
            // Writes empty strings over the stored userId and session instead of deleting the
            // keys. The isAuthenticated flag is not touched here, so signOut clears it separately.
            PlayerPrefs.SetString("userId", "");
            PlayerPrefs.SetString("session", "");
        }

        /// <summary>
        /// Sends the current userId. On success it merges the returned user into the existing
        /// Globals.user through parse instead of replacing the object. onSuccess always receives
        /// true, and onError receives the error string.
        /// </summary>
        public static void loadUser(Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError) {
            Dictionary<string,object> options = new Dictionary<string, object>();

            options.Add("userId", Globals.user.userId);

            NetworkAPIManager.getUser(options, (User user) => {
                Debug.Log("AuthenticationManager loadUser success " + user.stringify());
                Globals.user.parse(user.getDictionary());
                onSuccess(true);
            }, (string error) => {
                Debug.Log("AuthenticationManager loadUser error");
                onError(error);
            });
        }

        public static bool isAuthenticated() {
            // A missing key reads as 0, so a device that never signed in counts as not
            // authenticated.
            if (PlayerPrefs.GetInt("isAuthenticated") != 1) {
                return false;
            }
            return true;
        }

        public static void setIsAuthenticated(bool isAuthenticated) {
            PlayerPrefs.SetInt("isAuthenticated", isAuthenticated ? 1 : 0);
        }

        /// <summary>
        /// The friend list is cleared first, then the flag and the stored session, and the socket
        /// disconnect comes last.
        /// </summary>
        public static void signOut() {
            FriendsManager.instance.clearFriendsList();
            setIsAuthenticated(false);
            clearUserSession();
            Globals.isShowRooms = false;
            Globals.isAuthPhone = false;
            Debug.Log("[AuthenticationManager] signOut");
            FriendsManager.instance.friendListLoaded = false;
            DorreRelAuth.instance.disconnect();
        }

        /// <summary>
        /// Does nothing when loadUserSession finds no session. Otherwise it reconnects with the
        /// stored userId, session and app version. The error callback is null, so a failed
        /// reconnect never reaches the caller, and onComplete is optional.
        /// </summary>
        public static void init(Delegate.UserDelegate onComplete = null) {
            loadUserSession();
            if (Globals.isUserSession()) {
                Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("userId", Globals.user.userId);
                    options.Add("session", Globals.user.session);
                    options.Add("version", Config.VERSION_APP);

                NetworkAPIManager.connectUser(options, (User userOut) => {
                    if (onComplete != null) {
                        onComplete(userOut);
                    }
                }, null);
            }
        }

        public void signUpWithEmail(string email, string password, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError) {
            connectEmail(email, password, "signUp", onSuccess, onError);
        }

        public void signInWithEmail(string email, string password, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError) {
            connectEmail(email, password, "signIn", onSuccess, onError);
        }

        /// <summary>
        /// authType "e" and the authAction literals passed by signUpWithEmail and signInWithEmail
        /// match the values in Constants.
        /// </summary>
        public void connectEmail(string email, string password, string authAction, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError) {
            Debug.Log("[AuthenticationManager] connectEmail");
            Dictionary<string,object> options = new Dictionary<string, object>();

            options.Add("authType", "e");
            options.Add("authId", email);
            options.Add("authToken", password);
            options.Add("authAction", authAction);

    
            NetworkAPIManager.connectUser(options, (User userOut) => {
                Debug.Log("AuthenticaionManager connectEmail userOut: " + userOut.stringify());
                setIsAuthenticated(true);
                // Globals.user is replaced with a new User built from the response before
                // saveUserSession runs, so the new identity is the one persisted.
                Globals.user = new User(userOut);
                saveUserSession();

                string[] emailAddressComponents = email.Split('@');
                if (emailAddressComponents != null && emailAddressComponents.Length > 1) {
                    string domain = emailAddressComponents[1];
                    AnalyticsManager.setUserProperty("emailDomain", domain);
                }

                onSuccess(userOut);
            }, (string error) => {
                setIsAuthenticated(false);
                onError(error);
            });
        }

        /// <summary>
        /// Follows the same flow as connectEmail, with authType "p" and the phone code as token,
        /// but sends no authAction and records no domain property.
        /// </summary>
        public void connectPhone(string phone, string phoneCode, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError) {
            Debug.Log("[AuthenticationManager] connectPhone phone: " + phone);

            Dictionary<string,object> options = new Dictionary<string, object>();
            options.Add("authType", "p");
            options.Add("authId", phone);
            options.Add("authToken", phoneCode);

            NetworkAPIManager.connectUser(options, (User userOut) => {
                setIsAuthenticated(true);
                Globals.user = new User(userOut);
                saveUserSession();
                onSuccess(userOut);
            }, (string error) => {
                setIsAuthenticated(false);
                onError(error);
            });
        }
    }
}
