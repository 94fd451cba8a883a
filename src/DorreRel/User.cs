/*
 * Holds one user's profile and converts it to and from a Dictionary<string, object> that can be
 * written as JSON. parse sets every field it reads, using an empty or zero default when a key is
 * absent, except session, which changes only when the incoming value is non-empty. getDictionary
 * always writes userId, writes the other fields only when they differ from those defaults, and
 * leaves out hasFocus and time. The copy constructor sends a user through getDictionary and then
 * parse, so the copy does not share state with the source. isEqual compares only a subset of
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel {
    public class User {
        public string userId = "";
        public string channelId = "";
        public string session = "";
        public string username = "";
        public string discordUsername = "";
        public string name = "";
        public string urlPhoto = "";
        public string email = "";
        public string gender = "";
        public string about = "";
        public string link = "";
        public string appVersioniOS = "";
        public string appVersionAndroid = "";

        public float latitude;
        public float longitude;

        public int friends;
        public int followers;
        public int likes;
        public int views;
        public int messages;
        public int posts;
        public int credits;

        public bool isFollowing;
        public bool isFriend;
        public bool isOnline;
        public bool hasFocus;
        public bool isInvite;

        public int time;
        public int age;
        /// <summary>
        /// Has no initializer, so it is null unless parse sets it.
        /// </summary>
        public string ageTimeStamp;

        /// <summary>
        /// With no dictionary, every field keeps its initializer: strings "", numbers 0, booleans
        /// false, and ageTimeStamp null.
        /// </summary>
        public User(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        /// <summary>
        /// The copy goes through the dictionary, so hasFocus and time are not carried over and stay
        /// at their defaults.
        /// </summary>
        public User(User user) { parse(user.getDictionary()); }

        public void parse(Dictionary<string, object> obj) {
            userId = Parser.getString(obj, "userId", "");
            channelId = Parser.getString(obj, "channelId", "");
            username = Parser.getString(obj, "username", "");
            discordUsername = Parser.getString(obj, "discordUsername", "");
            name = Parser.getString(obj, "name", "");

            // An incoming profile with no session keeps the session already held, so a profile
            // refresh does not drop the logged-in session.
            var sessionTemp = Parser.getString(obj, "session", "");
            if (sessionTemp != "") {
                session = sessionTemp;
            }

            latitude = Parser.getFloat(obj, "latitude", 0);
            longitude = Parser.getFloat(obj, "longitude", 0);
            urlPhoto = Parser.getString(obj, "urlPhoto", "");
            email = Parser.getString(obj, "email", "");
            gender = Parser.getString(obj, "gender", "");

            friends = Parser.getInt(obj, "friends", 0);
            followers = Parser.getInt(obj, "followers", 0);
            likes = Parser.getInt(obj, "likes", 0);
            views = Parser.getInt(obj, "views", 0);
            messages = Parser.getInt(obj, "messages", 0);
            posts = Parser.getInt(obj, "posts", 0);
            credits = Parser.getInt(obj, "credits", 0);

            age = Parser.getInt(obj, "age", 0);
            ageTimeStamp = Parser.getString(obj, "ageTimeStamp", "");

            isFollowing = Parser.getBoolean(obj, "isFollowing", false);
            isFriend = Parser.getBoolean(obj, "isFriend", false);
            isOnline = Parser.getBoolean(obj, "isOnline", false);
            isInvite = Parser.getBoolean(obj, "isInvite", false);

            about = Parser.getString(obj, "about", "");
            link = Parser.getString(obj, "link", "");

            appVersioniOS = Parser.getString(obj, "appVersioniOS", "");
            appVersionAndroid = Parser.getString(obj, "appVersionAndroid", "");
        }

        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            // userId is the only key written even when empty.
            obj.Add("userId", userId);
            if (channelId != "") { obj.Add("channelId", channelId); }
            if (username != "") { obj.Add("username", username); }
            if (discordUsername != "") { obj.Add("discordUsername", discordUsername); }
            if (name != "") { obj.Add("name", name); }
            // Zero coordinates are left out; parse reads a missing key back as 0, so the value
            // survives a round trip.
            if (latitude != 0) { obj.Add("latitude", latitude); }
            if (longitude != 0) { obj.Add("longitude", longitude); }
            if (urlPhoto != "") { obj.Add("urlPhoto", urlPhoto); }
            if (session != "") { obj.Add("session", session); }
            if (email != "") { obj.Add("email", email); }
            if (gender != "") { obj.Add("gender", gender); }
            if (age != 0) { obj.Add("age", age); }
            if (ageTimeStamp != "") { obj.Add("ageTimeStamp", ageTimeStamp); }

            if (friends != 0) { obj.Add("friends", friends); }
            if (followers != 0) { obj.Add("followers", followers); }
            if (likes != 0) { obj.Add("likes", likes); }
            if (views != 0) { obj.Add("views", views); }
            if (messages != 0) { obj.Add("messages", messages); }
            if (posts != 0) { obj.Add("posts", posts); }
            if (credits != 0) { obj.Add("credits", credits); }

            // Booleans are written only when true, matching parse's default of false for a missing
            // key.
            if (isFollowing) { obj.Add("isFollowing", isFollowing); }
            if (isFriend) { obj.Add("isFriend", isFriend); }
            if (isOnline) { obj.Add("isOnline", isOnline); }
            if (isInvite) { obj.Add("isInvite", isInvite); }

            if (about != "") { obj.Add("about", about); }
            if (link != "") { obj.Add("link", link); }

            if (appVersioniOS != "") { obj.Add("appVersioniOS", appVersioniOS); }
            if (appVersionAndroid != "") { obj.Add("appVersionAndroid", appVersionAndroid); }

            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }

        /// <summary>
        /// A minimal payload of the id plus the session when there is one; for example, a user with
        /// userId "x" and no session gives only {"userId":"x"}.
        /// </summary>
        public Dictionary<string, object> getUserIdSession() {
            var obj = new Dictionary<string, object>();
            obj.Add("userId", userId);
            if (session != "") { obj.Add("session", session); }
            return obj;
        }

        public bool isSelf(string userIdIn) {
            // Plain string equality, so the comparison is exact and case-sensitive.
            return userId == userIdIn;
        }

        /// <summary>
        /// Compares only seven fields, so two users that differ only in counts, email or about are
        /// equal; a null userIn throws when its userId is read.
        /// </summary>
        public bool isEqual(User userIn) {
            if (userIn.userId != userId) { return false; }
            if (userIn.channelId != channelId) { return false; }
            if (userIn.isOnline != isOnline) { return false; }
            if (userIn.isFriend != isFriend) { return false; }
            if (userIn.name != name) { return false; }
            if (userIn.username != username) { return false; }
            if (userIn.urlPhoto != urlPhoto) { return false; }
            return true;
        }
    }
}
