using System.Collections.Generic;

namespace DorreRel.Social {
    /// <summary>
    /// A direct message as the server sends it; timestamp is in milliseconds and orders a conversation.
    /// </summary>
    public class Message {
        public string messageId = "";
        public string fromUserId = "";
        public string toUserId = "";
        public string name = "";
        public string message = "";
        public long timestamp;

        public Message(Dictionary<string, object> obj) {
            messageId = Parser.getString(obj, "messageId");
            fromUserId = Parser.getString(obj, "fromUserId");
            toUserId = Parser.getString(obj, "toUserId");
            name = Parser.getString(obj, "name");
            message = Parser.getString(obj, "message");
            timestamp = Parser.getLong(obj, "timestamp", 0);
        }
    }
}
