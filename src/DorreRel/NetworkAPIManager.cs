/*
 * Sends the app's JSON API calls, uploads byte arrays to an S3 bucket with a signed POST form, and
 * keeps one WebSocket open for live events. Each API method builds a BestHTTP request and attaches
 * a JSON body. Calls that need a session also get a Cookie built from Globals.user. The response
 * callback maps a missing response to "connection error", parses the body, and checks the
 * 'r'/'e'/'data' envelope through isError, getError and getData; it then turns 'data' into model
 * objects and calls onSuccess, or on failure the optional onError. The socket and the channel id
 * it reports live on the lazily created singleton, and the Globals flags isConnecting,
 * isCloseWebSocket, isReconnecting and isLostConnection coordinate connect, disconnect and the
 * automatic reconnect after an unplanned close. Cookie-bearing calls read Globals.user when they
 * are made, so it must be set before them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP.WebSocket;
using BestHTTP;
using System.Text;
using System.Security.Cryptography;

namespace DorreRel {
    /// <summary>
    /// Holds the one WebSocket connection and the channel id it reports. Every HTTP helper is
    /// static and keeps no state here, while the socket handlers are instance methods wired to the
    /// object that instance returns.
    /// </summary>
    public class NetworkAPIManager {
        /// <summary>
        /// Backing field for the lazily created instance; it stays null until instance is first
        /// read.
        /// </summary>
        static NetworkAPIManager _instance;

        /// <summary>
        /// Creates the object on first read and returns that same object afterwards, so connect,
        /// disconnect, sendEvent and the socket handlers all share one webSocket and one channelId.
        /// </summary>
        public static NetworkAPIManager instance {
            get {
                if (_instance == null) {
                    _instance = new NetworkAPIManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Current socket. It is null before the first connect and again after disconnect;
        /// sendEvent tests it for null to decide whether to open one, and connect replaces it with
        /// a new socket each time it gets past its guard.
        /// </summary>
        public WebSocket webSocket;
        /// <summary>
        /// Channel id sent in the update event on every socket open. connect and updateChannel
        /// overwrite it, onWebSocketOpen reads it, and sendEvent hands it back to connect when it
        /// has to open a socket.
        /// </summary>
        public string channelId;

        /// <summary>
        /// Joins base URL and endpoint by plain concatenation with no separator added, so with a
        /// base ending in '/', 'user/get' yields base + 'user/get'. A trailing slash on the
        /// endpoint, as in 'channels/get/', is kept exactly as written.
        /// </summary>
        public static string getUrlAPIApp(string endpoint) {
            return Config.URL_API_SELFIE_APP + endpoint;
        }

        /// <summary>
        /// String.Replace substitutes every '[bucket]' token in Config.URL_AWS_S3 with the bucket
        /// name; if the template holds no such token it comes back unchanged and the bucket
        /// argument has no effect.
        /// </summary>
        public static string getUrlS3Bucket(string bucket) {
            return Config.URL_AWS_S3.Replace("[bucket]", bucket);
        }

        /// <summary>
        /// Treats a response as failed unless it is a non-null dictionary whose 'r' value is the
        /// string 's'. Example: {"r":"s"} passes, while {"r":"f"}, {} and the null that results
        /// from a body that was not a JSON object all fail. A numeric or boolean 'r' also fails,
        /// because the 'as string' cast turns it into null.
        /// </summary>
        public static bool isError(Dictionary<string, object> responseObject) {
            if (responseObject == null || !responseObject.ContainsKey("r") || responseObject["r"] as string != "s") {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns the server's 'e' text, or an empty string when the response is null or has no
        /// 'e'; a non-string 'e' comes back as null through the 'as' cast. Callers pass this
        /// straight to onError, so a body that could not be parsed at all is reported with an empty
        /// message.
        /// </summary>
        public static string getError(Dictionary<string, object> responseObject) {
            if (responseObject == null || !responseObject.ContainsKey("e")) {
                return "";
            }
            return responseObject["e"] as string;
        }

        /// <summary>
        /// Returns 'data' only for a success envelope that also carries 'data', otherwise logs and
        /// returns null. It calls ContainsKey without a null test, so it needs a non-null
        /// dictionary; every caller reaches it only after isError has returned false, which already
        /// rules null out.
        /// </summary>
        public static object getData(Dictionary<string, object> responseObject) {
            if (!responseObject.ContainsKey("r") || responseObject["r"] as string != "s" || !responseObject.ContainsKey("data")) {
                Debug.Log("[NetworkAPIManager] error");
                return null;
            }

            return responseObject["data"];
        }

        //------------------------ 
        /**
         * User
         */ 
        // connect 
        public static void connectUser(Dictionary<string, object> userIn, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts userIn as JSON to user/connect without a session cookie, since this call is
            // what yields a User; on success the 'data' dictionary is wrapped in a User. The same
            // build, callback and send steps recur, with the endpoint, body and result type
            // changed, in the API methods below.
            Debug.Log("[NetworkAPIManager] connectUser API url: " + getUrlAPIApp("user/connect/"));
            // The callback is built first and only runs after Send completes; onSuccess and
            // onError are captured by the lambda, so this method returns before any result is
            // known.
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/connect")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] connectUser response");
                // A null response means no HTTP response was received at all. An HTTP error status
                // still arrives as a response and is judged below only by its JSON body, never by
                // its status code.
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] connectUser: " + response.DataAsText);
                // Json.Deserialize returns an object; the 'as' cast yields null for anything but a
                // JSON object, such as an array, a bare string or unparsable text, and isError
                // then reports that as a failure.
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                // onError is optional and checked for null, so a caller that passes none simply
                // hears nothing; either way the callback returns without reaching onSuccess.
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    // Returning here means onSuccess and onError are never both called for one
                    // response.
                    return;
                }

                // The 'data' dictionary is handed to the User constructor as is; a success
                // envelope without 'data' makes getData return null, and User is then built from
                // null.
                User user = new User(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(user);
                return;
            });

            // The body is serialized after the callback is attached but before Send; RawData
            // carries it as UTF-8 bytes under a JSON content type.
            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            // Send queues the request and returns at once; the callback above fires later with the
            // outcome.
            request.Send();
        }

        /// <summary>
        /// Connects without credentials by sending only {"version": Config.VERSION_APP}. The
        /// wrapper lambdas exist because connectUser calls onSuccess without a null check: handing
        /// it a non-null lambda that itself checks onComplete lets callers omit both callbacks.
        /// </summary>
        public static void connectAnonymousUser(Delegate.UserDelegate onComplete = null, Delegate.ErrorDelegate onError = null) {
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("version", Config.VERSION_APP);

            connectUser( 
                userIn, 
                (User user) => {
                    if (onComplete != null) {
                        onComplete(user);
                    }
                },
                (string error) => {
                    if (onError != null) {
                        onError(error);
                    }
                }
            );
        }

        /// <summary>
        /// Posts the caller's dictionary to password/forgot without a cookie and reports plain
        /// success as true. The body is whatever the caller supplies; nothing is added here.
        /// </summary>
        public static void forgotPassword(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] forgotPassword API url: " + getUrlAPIApp("password/forgot"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("password/forgot")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] forgotPassword response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] forgotPassword: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// Posts userIn to password/reset without a cookie and, unlike forgotPassword, returns the
        /// User built from 'data', so a successful reset yields a full object rather than a flag.
        /// </summary>
        public static void resetPassword(Dictionary<string, object> userIn, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] resetPassword API url: " + getUrlAPIApp("password/reset"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("password/reset")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] resetPassword response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] resetPassword: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // As in connectUser, a success envelope without 'data' gives the User constructor
                // a null dictionary.
                User user = new User(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(user);
                return;
            });

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // requestEmail
        public static void requestEmail(string authId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Sends {"authId": authId} to email/request without a cookie; success carries no
            // payload, so this method only ever passes true to onSuccess.
            Debug.Log("[NetworkAPIManager] requestEmail API url: " + getUrlAPIApp("email/request"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("email/request")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] requestEmail response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] requestEmail: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            // The body is assembled after the request object exists; the order is harmless because
            // nothing is read from the request until Send.
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("authId", authId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// Sends authId and emailCode to email/verify without a cookie. The outcome comes only
        /// through the envelope: a rejected code reaches onError with the server's 'e' text, and an
        /// accepted one yields true.
        /// </summary>
        public static void verifyEmail(string authId, string emailCode, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] verifyEmail API url: " + getUrlAPIApp("email/verify"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("email/verify")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] verifyEmail response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] verifyEmail: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("authId", authId);
            userIn.Add("emailCode", emailCode);            

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // subscribe to new or delete friend/invite events
        public static void subscribeChannelEvents(string channelIds, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"channelIds": channelIds} to channelevents/subscribe with the session cookie.
            // channelIds is a single string, so several ids must already be combined by the caller
            // in the form the server reads.
            Debug.Log("[NetworkAPIManager] subscribeChannelEvents API url: " + getUrlAPIApp("channelevents/subscribe"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channelevents/subscribe")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] subscribeChannelEvents response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] subscribeChannelEvents: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            Dictionary<string, object> userIn = new Dictionary<string, object>();
            // The string goes under 'channelIds' exactly as passed, without splitting or trimming.
            userIn.Add("channelIds", channelIds);            

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            // The Cookie header is built from Globals.user at this moment as
            // 'userId=<id>;session=<session>'. Globals.user must be non-null here, or reading its
            // fields throws before Send is reached.
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // unsubscribe to new or delete friend/invite events
        public static void unsubscribeChannelEvents(Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Takes no parameters: the cookie alone identifies the caller, and no RawData is set,
            // so the POST goes out with an empty body.
            Debug.Log("[NetworkAPIManager] unsubscribeChannelEvents API url: " + getUrlAPIApp("channelevents/unsubscribe"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channelevents/unsubscribe")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] unsubscribeChannelEvents response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] unsubscribeChannelEvents: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            request.AddHeader("Content-Type", "application/json");            
            // Only headers are set; with no RawData the server has no JSON to parse, even though a
            // JSON content type is declared.
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }

        // get user
        public static void getUser(Dictionary<string, object> userIn, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts the lookup keys in userIn to user/get with the cookie and wraps 'data' in one
            // User.
            Debug.Log("[NetworkAPIManager] getUser API url: " + getUrlAPIApp("user/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getUser response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getUser: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                User user = new User(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(user);
                return;
            });
            
            string data = Json.Serialize(userIn);            
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // get users
        public static void getUsers(Dictionary<string, object> userIn, Delegate.UsersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts userIn to users/get with the cookie; the server's 'data' must hold a 'users'
            // list, and each entry becomes a User in the order the server sent them.
            Debug.Log("[NetworkAPIManager] getUsers API url: " + getUrlAPIApp("users/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("users/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getUsers response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getUsers: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // Parser.getObject pulls 'users' out of 'data' and the 'as' cast expects a
                // List<object>. The foreach enumerates that result directly, so the reply must
                // carry the list, even an empty one, for onSuccess to be reached.
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "users") as List<object>;
                List<User> users = new List<User>();                                                
                foreach (object o in list) {
                    // An entry that is not a dictionary becomes null through the cast and is
                    // passed to the User constructor as null.
                    User user = new User(o as Dictionary<string, object>);
                    users.Add(user);
                }                
                // call success function back on the main thread 
                onSuccess(users);
                return;
            });
            
            string data = Json.Serialize(userIn);
            // Logs the serialized request body, which includes every field the caller put in
            // userIn.
            Debug.Log("NetworkAPIManager getUsers: " + data);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // get connected users
        public static void getConnectedUsers(Delegate.UsersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Same list parsing as getUsers against users/connected/get, but with no body: the
            // cookie alone selects whose connected users come back.
            Debug.Log("[NetworkAPIManager] getConnectedUsers API url: " + getUrlAPIApp("users/connected/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("users/connected/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getConnectedUsers response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getConnectedUsers: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "users") as List<object>;
                List<User> users = new List<User>();                                                             
                foreach (object o in list) {
                    User user = new User(o as Dictionary<string, object>);
                    users.Add(user);
                }
                // call success function back on the main thread 
                onSuccess(users);
                return;
            });
            // A JSON content type is declared although no body is attached.
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }       
        
        // set user
        public static void setUser(Dictionary<string, object> userIn, Delegate.UserDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts the fields to change to user/set with the cookie and returns the User built
            // from the 'data' the server sends back.
            Debug.Log("[NetworkAPIManager] setUser API url: " + getUrlAPIApp("user/set"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/set")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] connectUser response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] connectUser: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                User user = new User(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(user);
                return;
            });

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// Asks user/exists whether a user matching userIn exists. No cookie is sent, so this call
        /// does not read Globals.user. The answer is the 'isUserExists' boolean in 'data'.
        /// </summary>
        public static void isUserExists(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] isUserExist API url: " + getUrlAPIApp("user/exists/"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/exists")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] isUserExist response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] isUserExist: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // Parser.getBoolean is given false as its default value, so a success reply whose
                // 'data' lacks 'isUserExists' reports false.
                bool isUserExists = Parser.getBoolean(getData(responseObject) as Dictionary<string, object>, "isUserExists", false);
                                                                
                // call success function back on the main thread 
                onSuccess(isUserExists);
                return;
            });

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// Posts the invite fields in userIn to friend/invite with the cookie and reports only
        /// success or failure.
        /// </summary>
        public static void inviteFriend(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] inviteFriend API url: " + getUrlAPIApp("friend/invite"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("friend/invite")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] inviteFriend response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] inviteFriend: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(userIn);
            // Logs the outgoing JSON so the exact invite fields can be checked in the console.
            Debug.Log("NetworkAPIManager inviteFriend: " + data);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }        

        /// <summary>
        /// Posts userIn to invite/set with the cookie; the body is logged before sending, and
        /// success yields true.
        /// </summary>
        public static void setInvite(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] setInvite API url: " + getUrlAPIApp("invite/set"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("invite/set")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] setInvite response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] setInvite: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(userIn);
            Debug.Log("NetworkAPIManager setInvite: " + data);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// GET of invites/get with only the cookie; 'data.users' is parsed into User objects in
        /// server order.
        /// </summary>
        public static void getInvites(Delegate.UsersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] getInvites API url: " + getUrlAPIApp("invites/get"));
            // As a GET with no body, the request carries nothing but the path and the cookie.
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("invites/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getInvites response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getInvites: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }      
                // Invites come back as user records under the same 'users' key that the friend and
                // block lists use.
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "users") as List<object>;
                List<User> users = new List<User>();                                                             
                foreach (object o in list) {
                    User user = new User(o as Dictionary<string, object>);
                    users.Add(user);
                }
                // call success function back on the main thread 
                onSuccess(users);
                return;
            });
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }        

        /// <summary>
        /// Posts userIn to friend/remove with the cookie; the body is logged, and success yields
        /// true.
        /// </summary>
        public static void removeFriend(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] removeFriend API url: " + getUrlAPIApp("friend/remove"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("friend/remove")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] removeFriend response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] removeFriend: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(userIn);
            Debug.Log("NetworkAPIManager removeFriend: " + data);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        /// <summary>
        /// GET of friends/get with the cookie; 'data.users' becomes the list of User objects,
        /// parsed the same way as in getInvites.
        /// </summary>
        public static void getFriends(Delegate.UsersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            Debug.Log("[NetworkAPIManager] getFriends API url: " + getUrlAPIApp("friends/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("friends/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getFriends response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getFriends: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }  
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "users") as List<object>;
                List<User> users = new List<User>();                                                             
                foreach (object o in list) {
                    User user = new User(o as Dictionary<string, object>);
                    users.Add(user);
                }
                // call success function back on the main thread 
                onSuccess(users);
                return;
            });
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session); 
            request.Send();
        }

        // connectionset
        public static void setConnectionChannelId(string connectionId, string channelId, Delegate.BooleanDelegate onSuccess = null, Delegate.ErrorDelegate onError = null) {
            // Links a socket connection id to a channel by posting {"connectionId", "channelId"}
            // with the cookie. Both callbacks are optional here: onSuccess is tested for null
            // before it is called, unlike most methods in this class.
            Debug.Log("[NetworkAPIManager] setConnectionChannelId API url: " + getUrlAPIApp("connection/set/"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("connection/set")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] setConnectionChannelId response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] setConnectionChannelId: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                if (onSuccess != null) {
                    onSuccess(true);
                }
                return;
            });

            // Both keys are always sent; an empty string goes out as an empty value rather than
            // being left out.
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("connectionId", connectionId);
            userIn.Add("channelId", channelId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        ////// Block API
         // add
            public static void addBlock(string blockUserId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"blockUserId": blockUserId} to block/add with the cookie; removeBlock and
            // isBlockedBy send the same single key.
            Debug.Log("[NetworkAPIManager] addBlock API url: " + getUrlAPIApp("block/add"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("block/add")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] addBlock response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] addBlock: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("blockUserId", blockUserId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }        

        // get
        public static void getBlocks(Delegate.UsersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // GET of blocks/get with the cookie; the blocked users come back under 'data.users'
            // and are turned into User objects.
            Debug.Log("[NetworkAPIManager] getBlocks API url: " + getUrlAPIApp("blocks/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("blocks/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getBlocks response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getBlocks: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }    
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "users") as List<object>;
                List<User> users = new List<User>();                                                             
                foreach (object o in list) {
                    User user = new User(o as Dictionary<string, object>);
                    users.Add(user);
                }
                // call success function back on the main thread 
                onSuccess(users);
                return;
            });
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }

        // remove
        public static void removeBlock(string blockUserId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Counterpart of addBlock against block/remove, with the same one-key body and a true
            // result on success.
            Debug.Log("[NetworkAPIManager] removeBlock API url: " + getUrlAPIApp("block/remove"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("block/remove")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] removeBlock response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] removeBlock: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("blockUserId", blockUserId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // isBlockedBy
        public static void isBlockedBy(string blockUserId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"blockUserId": blockUserId} to block/by with the cookie and returns the
            // 'isBlockedBy' flag the server computes for that id.
            Debug.Log("[NetworkAPIManager] isBlockedBy API url: " + getUrlAPIApp("block/by"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("block/by")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] isBlockedBy response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] isBlockedBy: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // false is also the default given to Parser.getBoolean, so a reply without the
                // field looks the same as an explicit false.
                bool isBlockedBy = Parser.getBoolean(getData(responseObject) as Dictionary<string, object>, "isBlockedBy", false);
                                                                
                // call success function back on the main thread 
                onSuccess(isBlockedBy);
                return;
            });

            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("blockUserId", blockUserId);
            
            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }
        ////// Flag API
        // add
        public static void flagUser(string flagUserId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"flagUserId": flagUserId} to flag/add with the cookie and reports success as
            // true.
            Debug.Log("[NetworkAPIManager] flagUser API url: " + getUrlAPIApp("flag/add"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("flag/add")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] flagUser response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] flagUser: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("flagUserId", flagUserId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }        

        //------------------------ 
        /**
         * Push Notification 
         */ 
        private static string getPushNotificationType() {
            // Maps the running platform to the 'type' value sent when registering a push token:
            // 'ios' on the iPhone player, 'android' on Android, and an empty string anywhere else,
            // such as the editor or a desktop build.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                return "ios";
            }
            else if (Application.platform == RuntimePlatform.Android) {
                return "android";
            }

            return ""; 
        }

        // register
        public static void registerPushNotification(string token, Delegate.StringDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Registers the device token with notification/add, sending {"type": platform,
            // "token": token} with the cookie. On success it returns the 'arn' string from 'data',
            // with an empty string given to the parser as the default.
            Debug.Log("[NetworkAPIManager] registerPushNotification API url: " + getUrlAPIApp("notification/add"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("notification/add")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] registerPushNotification response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] registerPushNotification: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }


                // This string is the handle that deregisterPushNotification takes to undo the
                // registration.
                string arn = Parser.getString(getData(responseObject) as Dictionary<string, object>, "arn", "");
                                                                
                // call success function back on the main thread 
                onSuccess(arn);
                return;
            });
            
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            // The platform string comes from getPushNotificationType, so on an unsupported
            // platform 'type' is sent as an empty string.
            userIn.Add("type", NetworkAPIManager.getPushNotificationType());
            userIn.Add("token", token);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // deregister
        public static void deregisterPushNotification(string arn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"arn": arn} to notification/remove with the cookie; arn is the value
            // registerPushNotification delivered.
            Debug.Log("[NetworkAPIManager] deregisterPushNotification API url: " + getUrlAPIApp("notification/remove"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("notification/remove")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] deregisterPushNotification response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] deregisterPushNotification: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("arn", arn);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }


        //------------------------ 
        /**
         * User Content Data
         */ 
        // get content
        public static void getContent(Dictionary<string, object> contentIn, Delegate.ObjectDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts contentIn to content/get with the cookie and passes the raw 'data' dictionary
            // to onSuccess without building any model object.
            Debug.Log("[NetworkAPIManager] getContent API url: " + getUrlAPIApp("content/get") + contentIn);
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("content/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getContent response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getContent: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                Dictionary<string, object> data = getData(responseObject) as Dictionary<string, object>;
                
                // call success function back on the main thread 
                onSuccess(data);
                return;
            });

            // contentIn is serialized as given; any nested dictionaries or lists it holds keep
            // their structure in the JSON.
            string data = Json.Serialize(contentIn);

            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // new content
        public static void newContent(Dictionary<string, object> contentIn, Delegate.ObjectDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Same shape as getContent but against content/new: contentIn is posted and the raw
            // 'data' dictionary is returned.
            Debug.Log("[NetworkAPIManager] newContent API url: " + getUrlAPIApp("content/new") + contentIn);
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("content/new")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getContent response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] newContent: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                Dictionary<string, object> data = getData(responseObject) as Dictionary<string, object>;
                
                // call success function back on the main thread 
                onSuccess(data);
                return;
            });

            string data = Json.Serialize(contentIn);

            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }      

        // add user content        
        public static void addUserContent(string appId, Dictionary<string, object> content, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Stores content for an app by posting {"appId": appId, "content": content} with the
            // cookie; the content dictionary is nested as a JSON object, not as a string.
            Debug.Log("[NetworkAPIManager] addUserContent API url: " + getUrlAPIApp("user/content/add/"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/content/add/")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] addUserContent response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] addUserContent: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("appId", appId);
            userIn.Add("content", content);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // get user content
        public static void getUserContent(string appId, Delegate.ObjectDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"appId": appId} to user/content/get and returns the raw 'data' dictionary; it
            // is the read side of addUserContent.
            Debug.Log("[NetworkAPIManager] getUserContent API url: " + getUrlAPIApp("user/content/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/content/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getUserContent response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getUserContent: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                Dictionary<string, object> data = getData(responseObject) as Dictionary<string, object>;
                
                // call success function back on the main thread 
                onSuccess(data);
                return;
            });

            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("appId", appId);

            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }        

        //------------------------ AWS 
        public static void uploadBytes(string bucket, string directory, string filename, byte[] fileBytes, string contentType, Delegate.BooleanDelegate onSuccess) {
            // Uploads bytes straight to S3 with a POST form signed by Signature Version 4. It
            // writes a policy document, base64-encodes it, and signs that text with a key derived
            // from the secret, date, region and service. The same policy and signature are then
            // sent as form fields with the file. Only onSuccess is taken, and it gets false on
            // failure instead of an error string.
            DateTime utcDate = DateTime.UtcNow;
            // The policy expires Config.AWS_REQUEST_VALID_FOR_SECONDS after the current UTC time,
            // which bounds how long the signed form is accepted.
            DateTime expireDate = utcDate.AddSeconds(Config.AWS_REQUEST_VALID_FOR_SECONDS);
            // Format 's' gives the sortable pattern yyyy-MM-ddTHH:mm:ss with no zone, so 'Z' is
            // appended to mark UTC; the expiration keeps its dashes and colons.
            string requestTimeExpire = expireDate.ToString("s") + "Z";
            string requestTimeUTC = utcDate.ToString("s") + "Z";
            // Removing dashes and colons turns yyyy-MM-ddTHH:mm:ssZ into the compact
            // yyyyMMddTHHmmssZ form used for x-amz-date; the policy and the form field both use
            // this one string.
            requestTimeUTC = requestTimeUTC.Replace(" ", "").Replace("-", "").Replace(":", "");

            // Each condition here must agree with a form field added below: the bucket, an
            // unrestricted key and Content-Type prefix, acl public-read, status 201, and the
            // credential, algorithm and date built from the same utcDate. Changing a field below
            // without its condition here makes S3 reject the upload.
            string policyString = "{ \"expiration\": \"" + requestTimeExpire + 
                "\"," +
                "\"conditions\": [" + 
                "  { \"bucket\": \"" + bucket + "\" }," +
                "  [ \"starts-with\", \"$key\", \"\" ],"+
                "  [ \"starts-with\", \"$Content-Type\", \"\" ]," +
                "  { \"acl\": \"public-read\" }," +
                "  {\"success_action_status\": \"201\" }," +
                "  { \"x-amz-credential\": \"" + Config.ACCESS_KEY_AWS_S3_UGC + "/" + utcDate.ToString("yyyyMMdd") + "/us-east-1/s3/aws4_request\" }," +
                "  { \"x-amz-algorithm\": \"AWS4-HMAC-SHA256\" }," +
                "  { \"x-amz-date\": \"" + requestTimeUTC + "\" }" +
                "]}";
                                
            // The signature is computed over this base64 text rather than the raw JSON, as SigV4
            // POST policies require.
            string policyStringBase64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(policyString));
            // Signs the base64 policy with the derived key and renders the 32-byte HMAC as 64
            // lowercase hex characters. The date stamp used for the key equals the one in
            // x-amz-credential because both come from utcDate.
            string policyStringBase64Signed = ToHex(HmacSHA256(policyStringBase64, NetworkAPIManager.getSignatureKey(Config.ACCESS_SECRET_AWS_S3_UGC, utcDate.ToString("yyyyMMdd"), "us-east-1", "s3")));

            // Drops one leading slash from directory and appends filename with no separator, so
            // directory must end with '/' when a folder is wanted: '/photos/' and 'a.jpg' give
            // 'photos/a.jpg', while 'photos' and 'a.jpg' give 'photosa.jpg'.
            string key = (directory.StartsWith("/") ? directory.Substring(1) : directory) + filename;

            Debug.Log("[NetworkAPIManager] uploadBytes: " + key);
            // The request goes to the bucket URL from getUrlS3Bucket, not the app API, and carries
            // no session cookie.
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlS3Bucket(bucket)), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] response");
                // A missing response is reported as false, the same value an HTTP error produces,
                // so callers cannot tell the two apart.
                if (response == null) {
                    Debug.Log("[NetworkAPIManager] uploadBytes: connection error");
                    if (onSuccess != null) {
                        onSuccess(false);
                    }
                    return;
                }
                // IsSuccess is true for 2xx statuses, so with success_action_status set to 201 a
                // completed upload lands in this branch.
                if (response.IsSuccess) {
                    Debug.Log("[NetworkAPIManager] uploadBytes: success, " + response.DataAsText);
                    if (onSuccess != null) {
                        onSuccess(true);
                    }
                }
                else {
                    Debug.Log("[NetworkAPIManager] uploadBytes: error, " + response.DataAsText);
                    if (onSuccess != null) {
                        onSuccess(false);
                    }
                }
            });
            // Form field names and values mirror the policy conditions one for one.
            request.AddField("key", key);
            request.AddField("Content-Type", contentType);
            request.AddField("acl", "public-read");
            request.AddField("success_action_status", "201");            
            request.AddField("x-amz-credential", Config.ACCESS_KEY_AWS_S3_UGC + "/" + utcDate.ToString("yyyyMMdd") + "/us-east-1/s3/aws4_request");
            request.AddField("x-amz-algorithm", "AWS4-HMAC-SHA256");
            request.AddField("x-amz-date", requestTimeUTC);
            // The policy is base64-encoded again from the same string, giving exactly the text
            // that was signed above.
            request.AddField("policy", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(policyString)));
            request.AddField("x-amz-signature", policyStringBase64Signed); 

            // The file part is added after every other field; its filename is the full key and its
            // part content type matches the Content-Type field.
            request.AddBinaryData("file", fileBytes, key, contentType);
            request.Send();
        }



        /// <summary>
        /// Creates an HMAC-SHA256 instance by name, keys it with key, and hashes the UTF-8 bytes of
        /// data into 32 bytes. A fresh instance is made per call, so no keyed state carries from
        /// one call to the next.
        /// </summary>
        private static byte[] HmacSHA256(String data, Byte[] key) {
            KeyedHashAlgorithm kha = KeyedHashAlgorithm.Create("HmacSHA256");
            kha.Key = key;
    
            return kha.ComputeHash(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Derives the SigV4 signing key by chaining HMACs: the secret prefixed with 'AWS4' keys a
        /// hash of the date stamp, that output keys the region, then the service, then the literal
        /// 'aws4_request'. Each output is the next key, so the order is fixed, and a key derived
        /// for one date, region or service matches no other.
        /// </summary>
        private static byte[] getSignatureKey(String key, String dateStamp, String regionName, String serviceName) {
            byte[] kSecret = System.Text.Encoding.UTF8.GetBytes(("AWS4" + key).ToCharArray());
            byte[] kDate = HmacSHA256(dateStamp, kSecret);
            byte[] kRegion = HmacSHA256(regionName, kDate);
            byte[] kService = HmacSHA256(serviceName, kRegion);
            byte[] kSigning = HmacSHA256("aws4_request", kService);

            return kSigning;
        }

        /// <summary>
        /// BitConverter writes bytes as upper-case pairs joined by dashes, so {0xAB, 0x01} becomes
        /// 'AB-01'; removing the dashes and lower-casing yields 'ab01', the hex form the signature
        /// field takes.
        /// </summary>
        private static string ToHex(byte[] bytes) {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Prints a response body through Console rather than Unity's Debug.Log; it has the shape
        /// of a BestHTTP callback but produces no result.
        /// </summary>
        private static void onAPI(HTTPRequest request, HTTPResponse response) {
            Console.WriteLine("[NetworkAPIManager] response: " + response.DataAsText);
        }

        // websocket functions        
        public static void connect(string channelId, bool isSkipDisconnect = false) {
            // Opens a fresh socket to Config.URL_WEBSOCKET_DORREREL for channelId.
            // Globals.isConnecting turns overlapping calls into no-ops until the attempt ends;
            // onWebSocketOpen, onWebSocketClosed and onWebSocketError each clear it. A call
            // dropped by this guard does not update channelId either.
            if (Globals.isConnecting) {
                return;
            }
            Globals.isConnecting = true;
            // Stored before the socket opens because onWebSocketOpen reads it to send the first
            // update.
            instance.channelId = channelId;
            // By default the current socket is closed first through disconnect. With
            // isSkipDisconnect true an existing socket is left open with its handlers still
            // subscribed, while the field below is pointed at the new one.
            if (!isSkipDisconnect) {
                NetworkAPIManager.disconnect();
            }

            // Reset after disconnect, which sets it, so that an unplanned close of the new socket
            // takes the reconnect path in onWebSocketClosed.
            Globals.isCloseWebSocket = false;
            instance.webSocket = new WebSocket(new System.Uri(Config.URL_WEBSOCKET_DORREREL));
            // Gives the underlying HTTP upgrade request a five-second connect timeout.
            instance.webSocket.InternalRequest.ConnectTimeout = TimeSpan.FromSeconds(5);
            // Handlers are attached before Open so no event from this socket is missed; disconnect
            // removes the same four.
            instance.webSocket.OnOpen += instance.onWebSocketOpen;
            instance.webSocket.OnMessage += instance.onWebSocketMessage;
            instance.webSocket.OnClosed += instance.onWebSocketClosed;
            instance.webSocket.OnError += instance.onWebSocketError;
            instance.webSocket.Open();

            Debug.Log("[NetworkAPIManager] websocket connect");
        }

        /// <summary>
        /// Closes the current socket on purpose and forgets it, and does nothing when there is
        /// none. Globals.isCloseWebSocket is set first to mark the close as deliberate, so
        /// onWebSocketClosed, if it runs for this close, resets flags instead of reconnecting.
        /// </summary>
        public static void disconnect() {
            if (instance.webSocket == null) {
                return;
            }

            Globals.isCloseWebSocket = true;
            // Ping is told to stop before the socket goes away; onWebSocketOpen turns it back on
            // when Config.IS_PING is set.
            EventManager.instance.eventPing.Invoke(false);

            instance.webSocket.Close();
            // Unsubscribing after Close detaches this instance's handlers from the old socket, so
            // events that socket raises later no longer reach them.
            instance.webSocket.OnOpen -= instance.onWebSocketOpen;
            instance.webSocket.OnMessage -= instance.onWebSocketMessage;
            instance.webSocket.OnClosed -= instance.onWebSocketClosed;
            instance.webSocket.OnError -= instance.onWebSocketError;                   
            // Clearing the field is what makes sendEvent open a new socket on its next call.
            instance.webSocket = null;

            Debug.Log("[NetworkAPIManager] websocket disconnect");
        }

        /// <summary>
        /// Wraps any payload as {"action": action, "data": data} and sends it as one text frame.
        /// Example: sendEvent("update", {channelId: "c1"}) sends
        /// {"action":"update","data":{"channelId":"c1"}}. With no socket it first calls connect
        /// with the stored channelId and sends on the socket that connect created.
        /// </summary>
        public static void sendEvent(string action, object data) {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("action", action);
            obj.Add("data", data);

            string json = Json.Serialize(obj);

            Debug.Log("[NetworkAPIManager] sendEvent json: " + json);
            if (instance.webSocket == null) {
                NetworkAPIManager.connect(instance.channelId, false);
            }                
            instance.webSocket.Send(json);
        }

        /// <summary>
        /// Switches the stored channel and tells the server with an 'update' event carrying
        /// channelId and the current userId, plus roomId when it is not empty. Example:
        /// updateChannel("c1", "") sends channelId c1 and userId only, while updateChannel("c1",
        /// "r9") also sends roomId r9.
        /// </summary>
        public static void updateChannel(string channelId, string roomId) {
            Debug.Log("[NetworkAPIManager] updateChannelId");

            instance.channelId = channelId;
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("channelId", instance.channelId);
            data.Add("userId", Globals.user.userId);

            // Only the empty string is left out; a null roomId is not equal to "" and is added
            // with a null value.
            if (roomId != "") {
                data.Add("roomId", roomId);
            }

            NetworkAPIManager.sendEvent("update", data);
        }
        
        /// <summary>
        /// Runs once the socket connects. It clears the lost and connecting flags, announces
        /// channelId and userId with an 'update' event, starts ping if configured, and may rejoin a
        /// conference room.
        /// </summary>
        private void onWebSocketOpen(WebSocket webSocket) {
            Debug.Log("[NetworkAPIManager] onWebSocketOpen");
            Globals.isLostConnection = false;
            Globals.isConnecting = false;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("channelId", instance.channelId);
            data.Add("userId", Globals.user.userId);

            // This update is sent on every open, including the ones that connect starts from
            // onWebSocketClosed, so each new connection reports the channel again.
            sendEvent("update", data);

            if (Config.IS_PING) {
                EventManager.instance.eventPing.Invoke(true);
            }

            // The conference room is joined only when third-party streaming is off, this open is
            // not flagged as a reconnect, the game controller exists, and its game has started.
            // Globals.isReconnecting is read here before it is cleared below, so an open that
            // arrives while the flag is set skips the join.
            if (!TeltaBex.DndConfig.IS_THIRD_PARTY_STREAMING && !Globals.isReconnecting && TeltaBex.UIDndGameController.instance != null && TeltaBex.UIDndGameController.instance.isGameStart) {
                TeltaBex.DndNetworkController.instance.joinVirtualConferenceRoom();
            }
            // Cleared on every open, so a reconnect marking affects only the next open.
            Globals.isReconnecting = false;
        }

        /// <summary>
        /// Does no parsing: the raw text of each frame goes to EventManager.eventActionMessage, and
        /// listeners there decode it.
        /// </summary>
        private void onWebSocketMessage(WebSocket webSocket, string message) {
            Debug.Log("[NetworkAPIManager] onWebSocketMessage: " + message);
            EventManager.instance.eventActionMessage.Invoke(message);
        }

        /// <summary>
        /// Chooses between reconnecting and settling after a close. If disconnect did not mark the
        /// close as deliberate, isConnecting is cleared so connect's guard lets the call through.
        /// It then reconnects at once to Globals.channelId, a separate value from
        /// instance.channelId. A deliberate close just resets the three flags.
        /// </summary>
        private void onWebSocketClosed(WebSocket webSocket, ushort code, string message) {
            Debug.Log("[NetworkAPIManager] onWebSocketClosed");
            if (!Globals.isCloseWebSocket) {
                Debug.Log("[NetworkAPIManager] onWebSocketClosed connect");
                Globals.isCloseWebSocket = false;
                Globals.isConnecting = false;
                // Reconnects immediately with no delay and no attempt count; each unplanned close
                // starts one new connect.
                NetworkAPIManager.connect(Globals.channelId);
            }
            else {
                Globals.isCloseWebSocket = false;
                Globals.isConnecting = false;
                Globals.isReconnecting = false;
            }
        }

        /// <summary>
        /// Marks the connection as lost and clears the connecting and reconnecting flags, so a
        /// later connect call passes its guard; no reconnect is started from here.
        /// </summary>
        private void onWebSocketError(WebSocket webSocket, string error) {
            Debug.Log("[NetworkAPIManager] onWebSocketError: " + error);
            Globals.isLostConnection = true;
            Globals.isConnecting = false;
            Globals.isReconnecting = false;
        }

        ////// Contacts API
        // set
        public static void setContacts(List<Contact> contacts, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Uploads the address book as a flat list of {"n": name, "p": number} pairs, one per
            // distinct phone number across all contacts. Numbers lose a leading country code 1 in
            // the '+1' or '1' form before de-duplication, and entries containing '@' are skipped.
            // The stripped numbers are written back into the caller's Contact objects.
            Debug.Log("[NetworkAPIManager] setContacts API url: " + getUrlAPIApp("contacts/set"));
            List<object> contactsData = new List<object>();
            // Records numbers already emitted; the first contact that lists a number keeps it, and
            // later contacts with the same number add no entry.
            Dictionary<string, bool> addedPhoneNumbers = new Dictionary<string, bool>();
            for (int i=0; i < contacts.Count; i++) {
                for (int j=0; j < contacts[i].phoneNumbers.Count; j++) {
                    // '+1' followed by ten characters, a total length of 12, loses the first two:
                    // '+15551234567' becomes '5551234567'. Other lengths are left alone, so
                    // '+441234567890' is kept as it is.
                    if (contacts[i].phoneNumbers[j].IndexOf("+1") == 0 && contacts[i].phoneNumbers[j].Length == 12) {
                        contacts[i].phoneNumbers[j] = contacts[i].phoneNumbers[j].Substring(2);
                    }
                    else if (contacts[i].phoneNumbers[j].IndexOf("1") == 0 && contacts[i].phoneNumbers[j].Length == 11) {
                       // A bare leading '1' with eleven characters in total loses that digit:
                       // '15551234567' becomes '5551234567', the same result as the '+1' case.
                       contacts[i].phoneNumbers[j] = contacts[i].phoneNumbers[j].Substring(1);
                    }

                    // add phone number only once
                    if (!addedPhoneNumbers.ContainsKey(contacts[i].phoneNumbers[j]) && !contacts[i].phoneNumbers[j].Contains("@")) { // check if there is not email address in it
                        // The duplicate test runs after stripping, so '+15551234567' on one
                        // contact and '5551234567' on another count as one number and produce a
                        // single entry.
                        addedPhoneNumbers.Add(contacts[i].phoneNumbers[j], true);                        
                        Dictionary<string, object> contactData = new Dictionary<string, object>();
                        contactData.Add("n", contacts[i].name);
                        contactData.Add("p", contacts[i].phoneNumbers[j]);

                        contactsData.Add(contactData);
                    }                    
                }
            }

            // The whole list goes out in one request, however many contacts there are; an empty
            // input sends an empty 'contacts' array.
            Dictionary<string, object> userIn = new Dictionary<string, object>();
            userIn.Add("contacts", contactsData);

            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("contacts/set")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] setContacts response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] setContacts: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(userIn);
            // The logged body contains every uploaded name and number.
            Debug.Log("NetworkAPIManager setContacts: " + data);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session); 
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }              

        // get
        public static void getContacts(Delegate.ContactsDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts with no body and the cookie, and parses 'data.contacts' into Contact objects
            // in the order the server lists them.
            Debug.Log("[NetworkAPIManager] getContacts API url: " + getUrlAPIApp("contacts/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("contacts/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getContacts response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getContacts: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "contacts") as List<object>;
                List<Contact> contacts = new List<Contact>();                                                             
                foreach (object o in list) {
                    Contact contact = new Contact(o as Dictionary<string, object>);
                    contacts.Add(contact);
                }

                // call success function back on the main thread 
                onSuccess(contacts);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }

        //------------------------ Channel API
        // getChannel
        public static void getChannel(Dictionary<string, object> channelIn, Delegate.ChannelDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts channelIn to channel/get with the cookie and wraps 'data' in one Channel.
            Debug.Log("[NetworkAPIManager] getChannel API url: " + getUrlAPIApp("channel/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channel/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getChannel response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getChannel: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                Channel channel = new Channel(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(channel);
                return;
            });

            string data = Json.Serialize(channelIn);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session); 
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // newChannel
        public static void newChannel(Delegate.StringDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // GET of channel/new with the cookie; only the 'channelId' string comes back from
            // 'data', with an empty string as the parser default.
            Debug.Log("[NetworkAPIManager] newChannel API url: " + getUrlAPIApp("channel/new"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channel/new")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] newChannel response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] newChannel: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                string channelId = Parser.getString(getData(responseObject) as Dictionary<string, object>, "channelId", "");
                                                               
                // call success function back on the main thread 
                onSuccess(channelId);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }

        // getChannels
        public static void getChannels(Dictionary<string, object> channelIn, Delegate.ChannelsDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts channelIn to channels/get/ with the cookie and builds a Channel for each entry
            // of 'data.channels'.
            Debug.Log("[NetworkAPIManager] getChannels API url: " + getUrlAPIApp("channels/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channels/get/")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getChannels response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getChannels: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "channels") as List<object>;
                List<Channel> channels = new List<Channel>();                                                             
                foreach (object o in list) {
                    Channel channel = new Channel(o as Dictionary<string, object>);
                    channels.Add(channel);
                }

                onSuccess(channels);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            // The body is serialized inline and, unlike several methods here, is not logged.
            request.RawData = System.Text.Encoding.UTF8.GetBytes(Json.Serialize(channelIn));
            request.Send();
        }

        // addChannel
        public static void addChannel(Channel channelIn, Delegate.StringDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Sends the Channel's own stringify() output as the body and returns the 'channelId'
            // from 'data', with an empty-string default.
            Debug.Log("[NetworkAPIManager] addChannel API url: " + getUrlAPIApp("channel/add"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channel/add")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] addChannel response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] addChannel: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                string channelId = Parser.getString(getData(responseObject) as Dictionary<string, object>, "channelId", "");
                                                               
                // call success function back on the main thread 
                onSuccess(channelId);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            // The body text comes from the model rather than a dictionary, so its field names are
            // whatever stringify writes.
            request.RawData = System.Text.Encoding.UTF8.GetBytes(channelIn.stringify());
            request.Send();
        }

        // isChannelExist
        public static void isChannelExist(string channelId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError) {
            // Checks a channel id without a cookie, so it does not read Globals.user; the answer
            // is 'isChannelExists' from 'data' with false as the default. onError has no default
            // value here, so callers must pass it explicitly, though a null is still tolerated.
            Debug.Log("[NetworkAPIManager] isChannelExist API url: " + getUrlAPIApp("channel/exists"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channel/exists")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] isChannelExist response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] isChannelExist: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                bool isChannelExists = Parser.getBoolean(getData(responseObject) as Dictionary<string, object>, "isChannelExists", false);
                                                               
                // call success function back on the main thread 
                onSuccess(isChannelExists);
                return;
            });

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("channelId", channelId);

            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }

        // removeChannel
        public static void removeChannel(string channelId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"channelId": channelId} to channel/remove with the cookie and reports true on
            // success.
            Debug.Log("[NetworkAPIManager] removeChannel API url: " + getUrlAPIApp("channel/remove"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channel/remove")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] removeChannel response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] removeChannel: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("channelId", channelId);

            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }

        //------------------------ 
        /**
         * Room 
         */
        // get all rooms
        public static void getRooms(Dictionary<string, object> roomIn, Delegate.RoomsDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Sends roomIn as the body of a GET to rooms/get with the cookie and builds a Room for
            // each entry of 'data.rooms'.
            Debug.Log("[NetworkAPIManager] getRooms API url: " + getUrlAPIApp("rooms/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("rooms/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getRooms response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getRooms: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "rooms") as List<object>;
                List<Room> rooms = new List<Room>();                                                             
                foreach (object o in list) {
                    Room room = new Room(o as Dictionary<string, object>);
                    rooms.Add(room);
                }

                // call success function back on the main thread 
                onSuccess(rooms);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(Json.Serialize(roomIn));
            request.Send();
        }        

        // get room        
        public static void getRoom(Dictionary<string, object> roomIn, Delegate.RoomDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts roomIn to room/get after logging the body and the caller's userId, and wraps
            // 'data' in one Room.
            Debug.Log("[NetworkAPIManager] getRoom API url: " + getUrlAPIApp("room/get"));
            Debug.Log("[NetworkAPIManager] getRoom roomIn: " + Json.Serialize(roomIn));
            Debug.Log("[NetworkAPIManager] getRoom userId: " + Globals.user.userId);
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("room/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getRoom response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getRoom: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                Room room = new Room(getData(responseObject) as Dictionary<string, object>);

                // call success function back on the main thread 
                onSuccess(room);
                return;
            });
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session); 
            request.RawData = System.Text.Encoding.UTF8.GetBytes(Json.Serialize(roomIn));         
            request.Send();
        }

        //------------------------ 
        /**
         * Channel Filter 
         */
        // add
        public static void addChannelFilterUser(ChannelFilter channelFilter, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts the ChannelFilter's stringify() output to channelfilteruser/add with the
            // cookie and reports success as true.
            Debug.Log("[NetworkAPIManager] addChannel API url: " + getUrlAPIApp("channel/add"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channelfilteruser/add")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] addChannelFilterUser response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] addChannelFilterUser: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(channelFilter.stringify());
            request.Send();
        }

        // get
        public static void getChannelFiltersByUserId(Delegate.ChannelFiltersDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts with no body; the cookie selects the user, and 'data.channelFilters' becomes a
            // list of ChannelFilter objects.
            Debug.Log("[NetworkAPIManager] getChannelFiltersByUserId API url: " + getUrlAPIApp("channelfilteruser/get/"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("channelfilteruser/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getChannelFiltersByUserId response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getChannelFiltersByUserId: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "channelFilters") as List<object>;
                List<ChannelFilter> channelFilters = new List<ChannelFilter>();                                                             
                foreach (object o in list) {
                    ChannelFilter channelFilter = new ChannelFilter(o as Dictionary<string, object>);
                    channelFilters.Add(channelFilter);
                }

                // call success function back on the main thread 
                onSuccess(channelFilters);
                return;
            });
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session); 
            request.Send();
        }

        //------------------------ 
        /**
         * Events 
         */
        // getClubEvents
        public static void getClubEvents(Dictionary<string, object> eventIn, Delegate.ChatEventsDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts eventIn to events/get with the cookie and builds a ChatEvent for each entry of
            // 'data.events'.
            Debug.Log("[NetworkAPIManager] getClubEvents API url: " + getUrlAPIApp("events/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("events/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getClubEvents response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getClubEvents: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "events") as List<object>;
                List<ChatEvent> chatEvents = new List<ChatEvent>();                                                             
                foreach (object o in list) {
                    ChatEvent chatEvent = new ChatEvent(o as Dictionary<string, object>);
                    chatEvents.Add(chatEvent);
                }

                // call success function back on the main thread 
                onSuccess(chatEvents);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(Json.Serialize(eventIn));            
            request.Send();
        }

        // waveUser
        public static void waveUser(Dictionary<string, object> userIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts userIn to user/wave with the cookie; only success or failure comes back.
            Debug.Log("[NetworkAPIManager] waveUser API url: " + getUrlAPIApp("user/wave"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("user/wave")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] wave response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] waveUser: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });
            
            string data = Json.Serialize(userIn);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        //------------------------ 
        /**
         * Phone
         */ 
        // get phone
        public static void getPhone(Delegate.StringDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // GET of phone/get with the cookie. The 'phone' string from 'data', empty by default,
            // is stored in Globals.phone before onSuccess runs, so the callback and later readers
            // see the same value.
            Debug.Log("[NetworkAPIManager] getPhone API url: " + getUrlAPIApp("phone/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("phone/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getPhone response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getPhone: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                string phone = Parser.getString(getData(responseObject) as Dictionary<string, object>, "phone", "");
                // Written only on success; a failed call leaves the previous Globals.phone as it
                // was.
                Globals.phone = phone;

                // call success function back on the main thread 
                onSuccess(phone);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.Send();
        }

        // set phone
        public static void setPhone(string phone, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"phone": phone} to phone/set with the cookie; the number is sent as given,
            // without the prefix stripping that setContacts applies.
            Debug.Log("[NetworkAPIManager] setPhone API url: " + getUrlAPIApp("phone/set"));
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("phone", phone);

            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("phone/set")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] setPhone response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] setPhone: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            // The dictionary was filled before the request was built; either order works because
            // nothing is read until Send.
            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");    
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);        
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }

        // verify phone
        public static void verifyPhone(string phoneCode, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"phoneCode": phoneCode} to phone/verify with the cookie; the body names no
            // phone, so the session decides which number the code is checked against.
            Debug.Log("[NetworkAPIManager] verifyPhone API url: " + getUrlAPIApp("phone/verify"));
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("phoneCode", phoneCode);

            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("phone/verify")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] verifyPhone response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] verifyPhone: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }

        // auth phone
        public static void authPhone(string phone, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"phone": phone} to phone/auth with no cookie, so it does not read
            // Globals.user; success carries no payload and yields true.
            Debug.Log("[NetworkAPIManager] authPhone API url: " + getUrlAPIApp("phone/auth"));
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("phone", phone);

            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("phone/auth")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] authPhone response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] authPhone: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");            
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }

        //------------------------ 
        /**
         * Time
         */
        // get
        public static void getTime(Delegate.LongDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // GET of time/get without a cookie; it returns 'timeInMilliSeconds' from 'data' as a
            // long, with 0 as the parser default.
            Debug.Log("[NetworkAPIManager] getTime API url: " + getUrlAPIApp("time/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("time/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getTime response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getTime: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // A long holds the full millisecond count, which would overflow a 32-bit int.
                long timeInMilliSeconds = Parser.getLong(getData(responseObject) as Dictionary<string, object>, "timeInMilliSeconds", 0);
                                    
                // call success function back on the main thread 
                onSuccess(timeInMilliSeconds);
                return;
            });
            request.AddHeader("Content-Type", "application/json");            
            request.Send();
        }       

        //------------------------ 
        /**
         * Config 
         */
        // get
        public static void getConfig(string os, Delegate.StringDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"os": os} to config/get without a cookie and returns the 'appVersion' string
            // from 'data', empty by default.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("os", os);

            Debug.Log("[NetworkAPIManager] getConfig API url: " + getUrlAPIApp("config/get") + " os:" + Json.Serialize(data));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("config/get")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getConfig response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    // This is the only method here that shows the internet warning itself, and it
                    // does so only for a missing response; an error envelope goes to onError
                    // alone.
                    UIWarningController.instance.enableInternetWarning(true);
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getConfig: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }


                // Only 'appVersion' is taken from 'data'; any other config fields in the reply are
                // not passed on.
                string appVersion = Parser.getString(getData(responseObject) as Dictionary<string, object>, "appVersion", "");
                                                                          
                // call success function back on the main thread 
                onSuccess(appVersion);
                return;
            });

            string json = Json.Serialize(data);
            request.AddHeader("Content-Type", "application/json");
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.Send();
        }


        //------------------------ 
        /**
         * Messages 
         */
        // send message
        public static void sendMessage(Dictionary<string, object> messageIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts messageIn to message/send with the cookie; the full body is logged before
            // sending.
            Debug.Log("[NetworkAPIManager] sendMessage API url: " + getUrlAPIApp("message/send"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("message/send")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] sendMessage response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] sendMessage: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(messageIn);
            Debug.Log("NetworkAPIManager sendMessage: " + data);

            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // remove message
        public static void removeMessage(string messageId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts {"messageId": messageId} to message/remove with the cookie and reports true on
            // success.
            Debug.Log("[NetworkAPIManager] removeMessage API url: " + getUrlAPIApp("message/remove"));
            Dictionary<string, object> messageIn = new Dictionary<string, object>();
            messageIn.Add("messageId", messageId);

            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("message/remove")), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] removeMessage response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] removeMessage: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }

                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            string data = Json.Serialize(messageIn);
            Debug.Log("NetworkAPIManager removeMessage: " + data);

            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }

        // get messages
        public static void getMessages(Dictionary<string, object> messageIn, Delegate.MessagesDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Sends messageIn as the body of a GET to messages/get with the cookie and builds a
            // DorreRel.Social.Message for each entry of 'data.messages'.
            Debug.Log("[NetworkAPIManager] getMessages API url: " + getUrlAPIApp("messages/get"));
            HTTPRequest request = new HTTPRequest(new System.Uri(getUrlAPIApp("messages/get")), HTTPMethods.Get, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] getMessages response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] getMessages: " + response.DataAsText);
                Dictionary<string, object> responseObject = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
                if (isError(responseObject)) {
                    if (onError != null) {
                        onError(getError(responseObject));
                    }
                    Debug.Log("responseObject");
                    return;
                }
                List<object> list = Parser.getObject(getData(responseObject) as Dictionary<string, object>, "messages") as List<object>;
                List<DorreRel.Social.Message> messages = new List<DorreRel.Social.Message>();                                                             
                foreach (object o in list) {
                    DorreRel.Social.Message message = new DorreRel.Social.Message(o as Dictionary<string, object>);
                    messages.Add(message);
                }

                // call success function back on the main thread 
                onSuccess(messages);
                return;
            });

            string data = Json.Serialize(messageIn);
            Debug.Log("NetworkAPIManager getMessages: " + data);

            request.AddHeader("Content-Type", "application/json");            
            request.AddHeader("Cookie", "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();
        }
        
        /**
         * Amplitude
         */
        // send event
        public static void sendAmplitudeEvent(Dictionary<string, object> dataIn, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError = null) {
            // Posts dataIn as JSON to Config.AMPLITUDE_URL_API, outside the app API and without a
            // cookie. Unlike the other API methods it does not parse the reply: any non-null
            // response, whatever its status, reaches onSuccess(true), and only a missing response
            // reaches onError.
            Debug.Log("[NetworkAPIManager] sendAmplitudeEvent API url: " + Config.AMPLITUDE_URL_API);
            HTTPRequest request = new HTTPRequest(new System.Uri(Config.AMPLITUDE_URL_API), HTTPMethods.Post, (HTTPRequest req, HTTPResponse response) => {
                Debug.Log("[NetworkAPIManager] sendAmplitudeEvent response");
                if (response == null) {
                    if (onError != null) {
                        onError("connection error");
                    }
                    Debug.Log("connection error");
                    return;
                }
                
                Debug.Log("[NetworkAPIManager] sendAmplitudeEvent: " + response.DataAsText);
                // call success function back on the main thread 
                onSuccess(true);
                return;
            });

            // dataIn is serialized whole; this method adds no fields of its own.
            string data = Json.Serialize(dataIn);
            request.AddHeader("Content-Type", "application/json");           
            request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
            request.Send();            
        }
        
    }
}
