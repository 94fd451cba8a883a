/*
 * Holds a chat event's eight string fields, each under a JSON key of the same name, and converts
 * it to and from the dictionaries that Json reads and writes.
 */
using System.Collections.Generic;

namespace DorreRel {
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
        /// Copies by a round trip through getDictionary and parse, so the copy's fields equal the
        /// source's and later changes to either stay separate.
        /// </summary>
        public ChatEvent(ChatEvent chatEvent) { parse(chatEvent.getDictionary()); }

        /// <summary>
        /// Overwrites all eight fields; the empty text passed to Parser.getString is each one's
        /// fallback.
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
        /// Only non-empty fields become entries, e.g. an event with just eventId and roomId set
        /// gives a dictionary of two keys.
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
}
