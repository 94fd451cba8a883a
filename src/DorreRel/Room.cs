/*
 * Holds a room's text fields along with its channels and users, and converts it to and from the
 * dictionary form that Json uses. parse reads a deserialized dictionary, getDictionary builds one
 * back by asking each Channel and User for its own dictionary, and stringify turns that into JSON
 * text.
 */
using System.Collections.Generic;

namespace DorreRel {
    public class Room {
        public string roomId = "";
        public string roomName = "";
        public string roomFilter = "";
        public string roomFilterName = "";
        public string roomUrlPhoto = "";

        public List<Channel> channels = new List<Channel>();
        public List<User> users = new List<User>();

        public Room(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        /// <summary>
        /// Copies by going through getDictionary and then parse, so the copy gets new lists and new
        /// Channel and User objects built from the source's dictionaries.
        /// </summary>
        public Room(Room room) { parse(room.getDictionary()); }

        public void parse(Dictionary<string, object> obj) {
            // A missing or non-string key resets the field to "", so parsing replaces all five
            // text fields.
            roomId = Parser.getString(obj, "roomId", "");
            roomName = Parser.getString(obj, "roomName", "");
            roomFilter = Parser.getString(obj, "roomFilter", "");
            roomFilterName = Parser.getString(obj, "roomFilterName", "");
            roomUrlPhoto = Parser.getString(obj, "roomUrlPhoto", "");

            // The lists are cleared and rebuilt only when the key holds a list; if the key is
            // missing, parse keeps the channels and users that were already there.
            var list1 = Parser.getObject(obj, "channels") as List<object>;
            if (list1 != null) {
                channels.Clear();
                for (var i = 0; i < list1.Count; i++) {
                    var channel = new Channel(list1[i] as Dictionary<string, object>);
                    channels.Add(channel);
                }
            }

            var list2 = Parser.getObject(obj, "users") as List<object>;
            if (list2 != null) {
                users.Clear();
                for (var i = 0; i < list2.Count; i++) {
                    var user = new User(list2[i] as Dictionary<string, object>);
                    users.Add(user);
                }
            }
        }

        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            // Empty text fields are left out of the dictionary. Parsing the result reads those
            // missing keys back as "", so a round trip keeps them equal.
            if (roomId != "") { obj.Add("roomId", roomId); }
            if (roomName != "") { obj.Add("roomName", roomName); }
            if (roomFilter != "") { obj.Add("roomFilter", roomFilter); }
            if (roomFilterName != "") { obj.Add("roomFilterName", roomFilterName); }
            if (roomUrlPhoto != "") { obj.Add("roomUrlPhoto", roomUrlPhoto); }

            // channels
            var list1 = new List<object>();
            for (var i = 0; i < channels.Count; i++) {
                list1.Add((channels[i]).getDictionary());
            }
            // The channels and users keys are always written, even as empty lists, so parsing the
            // result clears both lists of the room that reads it.
            obj.Add("channels", list1);

            // users
            var list2 = new List<object>();
            for (var i = 0; i < users.Count; i++) {
                list2.Add((users[i]).getDictionary());
            }
            obj.Add("users", list2);

            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }
}
