/*
 * Models a channel with its scalar fields and a list of User objects, read from and written to a
 * string-keyed dictionary. parse fills the fields and builds one User per entry of the users list.
 * getDictionary reverses this and leaves out every field at its default value except users. The
 * copy constructor and stringify both go through getDictionary.
 */
using System.Collections.Generic;

namespace DorreRel
{
    public class Channel
    {
        public string channelId = "";
        public string channelName = "";
        public string channelFilter = "";
        public string channelUrlPhoto = "";
        public bool isThirdPartyStreaming = false;
        public string roomId = "";
        public int weight = 0;
        public List<User> users = new List<User>();
        
        public Channel(Dictionary<string, object> obj = null)
        {
            if (obj != null)
            {
                parse(obj);
            }
        }
        
        /// <summary>
        /// Copying through the dictionary gives the new channel its own User objects, each built
        /// from a user's dictionary, not the same instances.
        /// </summary>
        public Channel(Channel channel)
        {
            parse(channel.getDictionary());
        }

        public void parse(Dictionary<string, object> obj)
        {
            this.channelId = Parser.getString(obj, "channelId");
            this.channelName = Parser.getString(obj, "channelName");
            this.channelFilter = Parser.getString(obj, "channelFilter");
            this.channelUrlPhoto = Parser.getString(obj, "channelUrlPhoto");
            this.isThirdPartyStreaming = Parser.getBoolean(obj, "isThirdPartyStreaming");
            this.roomId = Parser.getString(obj, "roomId");
            this.weight = Parser.getInt(obj, "weight");

            // The users entry is used only when it is a List<object>; otherwise the current users
            // list is kept unchanged.
            var serverUsers = Parser.getObject(obj, "users") as List<object>;
            if (serverUsers != null)
            {
                // Clearing first keeps a repeated parse from appending to users already held.
                users.Clear();
                for (int i = 0; i < serverUsers.Count; i++)
                {
                    // An element that is not a dictionary reaches the User constructor as null.
                    var user = new User(serverUsers[i] as Dictionary<string, object>);
                    users.Add(user);
                }
            }
        }

        public Dictionary<string, object> getDictionary()
        {
            var obj = new Dictionary<string, object>();
            if (channelId != "") obj.Add("channelId", channelId);
            if (channelName != "") obj.Add("channelName", channelName);
            if (channelFilter != "") obj.Add("channelFilter", channelFilter);
            if (channelUrlPhoto != "") obj.Add("channelUrlPhoto", channelUrlPhoto);
            // False and zero are omitted just like empty strings.
            if (isThirdPartyStreaming) obj.Add("isThirdPartyStreaming", true);
            if (roomId != "") obj.Add("roomId", roomId);
            if (weight != 0) obj.Add("weight", weight);
            
            var serverUsers = new List<object>();
            for (int i = 0; i < users.Count; i++)
            {
                serverUsers.Add(users[i].getDictionary());
            }
            // users is always written, as an empty list when there are none.
            obj.Add("users", serverUsers);
            
            return obj;
        }

        public string stringify()
        {
            return Json.Serialize(getDictionary());
        }
    }
}
