using DorreRel;
using DorreRel.Social;
using TeltaBex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Mirrors the filter fields of a channel, so it can be built from a channel's dictionary and
    /// sent back as JSON with only the non-empty keys.
    /// </summary>
    public class ChannelFilter {
        public string channelFilter = "";
        public string channelFilterName = "";
        public string channelFilterUrlPhoto = "";

        public ChannelFilter(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        /// <summary>
        /// Reads whichever of the three filter keys the channel's dictionary carries; any key it
        /// lacks becomes an empty string.
        /// </summary>
        public ChannelFilter(Channel channel) { parse(channel.getDictionary()); }

        /// <summary>
        /// Every field is overwritten, so a key missing from obj resets that field to "" rather
        /// than keeping its old value.
        /// </summary>
        public void parse(Dictionary<string, object> obj) {
            channelFilter = Parser.getString(obj, "channelFilter", "");
            channelFilterName = Parser.getString(obj, "channelFilterName", "");
            channelFilterUrlPhoto = Parser.getString(obj, "channelFilterUrlPhoto", "");
        }

        /// <summary>
        /// Empty fields are left out, so a filter with all three fields empty serialises to "{}",
        /// and parsing that back gives the same object.
        /// </summary>
        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            if (channelFilter != "") { obj.Add("channelFilter", channelFilter); }
            if (channelFilterName != "") { obj.Add("channelFilterName", channelFilterName); }
            if (channelFilterUrlPhoto != "") { obj.Add("channelFilterUrlPhoto", channelFilterUrlPhoto); }
            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }

    /// <summary>
    /// Event record with string fields only; "" stands for "not set" both when parsing and when
    /// serialising.
    /// </summary>
    public class ChatEvent {
        public string channelId = "";
        public string eventDescription = "";
        public string eventFilter = "";
        public string eventId = "";
        public string eventName = "";
        public string eventUrlInfo = "";
        public string eventUrlPromo = "";
        public string roomId = "";

        public ChatEvent(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        /// <summary>
        /// Copies by going through getDictionary and parse, so the new instance shares no state
        /// with the source beyond the immutable strings.
        /// </summary>
        public ChatEvent(ChatEvent chatEvent) { parse(chatEvent.getDictionary()); }

        /// <summary>
        /// Resets every field, so calling parse on an existing event replaces it rather than
        /// merging into it.
        /// </summary>
        public void parse(Dictionary<string, object> obj) {
            channelId = Parser.getString(obj, "channelId", "");
            eventDescription = Parser.getString(obj, "eventDescription", "");
            eventFilter = Parser.getString(obj, "eventFilter", "");
            eventId = Parser.getString(obj, "eventId", "");
            eventName = Parser.getString(obj, "eventName", "");
            eventUrlInfo = Parser.getString(obj, "eventUrlInfo", "");
            eventUrlPromo = Parser.getString(obj, "eventUrlPromo", "");
            roomId = Parser.getString(obj, "roomId", "");
        }

        /// <summary>
        /// Omits empty strings, so a field that is "" in memory is absent from the JSON, not sent
        /// as an empty value.
        /// </summary>
        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            if (channelId != "") { obj.Add("channelId", channelId); }
            if (eventDescription != "") { obj.Add("eventDescription", eventDescription); }
            if (eventFilter != "") { obj.Add("eventFilter", eventFilter); }
            if (eventId != "") { obj.Add("eventId", eventId); }
            if (eventName != "") { obj.Add("eventName", eventName); }
            if (eventUrlInfo != "") { obj.Add("eventUrlInfo", eventUrlInfo); }
            if (eventUrlPromo != "") { obj.Add("eventUrlPromo", eventUrlPromo); }
            if (roomId != "") { obj.Add("roomId", roomId); }
            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }

    /// <summary>
    /// Holder for the callback signatures used by the networking and UI code; it has no members of
    /// its own.
    /// </summary>
    public class Delegate {
        #region Callbacks
        public delegate void BooleanDelegate(bool isSuccess);
        public delegate void ChannelDelegate(Channel channel);
        public delegate void ChannelFiltersDelegate(List<ChannelFilter> channelFilters);
        public delegate void ChannelsDelegate(List<Channel> channels);
        public delegate void ChatEventsDelegate(List<ChatEvent> chatEvents);
        public delegate void CompleteDelegate();
        public delegate void ContactsDelegate(List<Contact> contacts);
        public delegate void ErrorDelegate(string error);
        public delegate void FileDelegate(bool isSuccess, string url);
        public delegate void LongDelegate(long longIn);
        public delegate void MediasDelegate(List<Media> media);
        public delegate void MessagesDelegate(List<Message> messages);
        public delegate void NetworkDelegate(object parameters);
        public delegate void ObjectDelegate(Dictionary<string, object> objectIn);
        public delegate void RoomDelegate(Room room);
        public delegate void RoomsDelegate(List<Room> rooms);
        public delegate void StringDelegate(string stringData);
        public delegate void TextureDelegate(Texture2D texture);
        public delegate void UserDelegate(User user);
        public delegate void UsersDelegate(List<User> users);
        public delegate void VideoDelegate(Video video);
        public delegate void VideosDelegate(List<Video> videos);
        #endregion
    }

    /// <summary>
    /// Room with nested channels and users; the nested lists are rebuilt from JSON arrays.
    /// </summary>
    public class Room {
        public string roomId = "";
        public string roomName = "";
        public string roomFilter = "";
        public string roomFilterName = "";
        public string roomUrlPhoto = "";

        /// <summary>
        /// Initialised here so the lists are never null, even when no dictionary is passed to the
        /// constructor.
        /// </summary>
        public List<Channel> channels = new List<Channel>();
        public List<User> users = new List<User>();

        public Room(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        public Room(Room room) { parse(room.getDictionary()); }

        public void parse(Dictionary<string, object> obj) {
            roomId = Parser.getString(obj, "roomId", "");
            roomName = Parser.getString(obj, "roomName", "");
            roomFilter = Parser.getString(obj, "roomFilter", "");
            roomFilterName = Parser.getString(obj, "roomFilterName", "");
            roomUrlPhoto = Parser.getString(obj, "roomUrlPhoto", "");

            // The lists are only cleared when the key is present as an array; a missing "channels"
            // key keeps the existing channels, unlike the string fields, which reset.
            var list1 = Parser.getObject(obj, "channels") as List<object>;
            if (list1 != null) {
                channels.Clear();
                for (var i = 0; i < list1.Count; i++) {
                    // An element that is not a dictionary becomes null here, so that channel keeps
                    // its defaults.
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

        /// <summary>
        /// Both lists are always written, even when empty, so the JSON carries "channels":[] and
        /// "users":[]; a reparse then clears the lists instead of keeping stale entries.
        /// </summary>
        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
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
