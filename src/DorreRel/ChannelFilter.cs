/*
 * Holds a channel filter as three strings and converts it to and from the dictionaries that Json
 * reads and writes.
 */
using System.Collections.Generic;

namespace DorreRel {
    public class ChannelFilter {
        public string channelFilter = "";
        public string channelFilterName = "";
        public string channelFilterUrlPhoto = "";

        /// <summary>
        /// With no dictionary, every field keeps its empty default.
        /// </summary>
        public ChannelFilter(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        public ChannelFilter(Channel channel) { parse(channel.getDictionary()); }

        /// <summary>
        /// Overwrites every field, with empty text as the fallback passed to Parser.getString.
        /// </summary>
        public void parse(Dictionary<string, object> obj) {
            channelFilter = Parser.getString(obj, "channelFilter", "");
            channelFilterName = Parser.getString(obj, "channelFilterName", "");
            channelFilterUrlPhoto = Parser.getString(obj, "channelFilterUrlPhoto", "");
        }

        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            // Empty fields are left out, so a filter with all three fields empty gives {} from
            // stringify.
            if (channelFilter != "") { obj.Add("channelFilter", channelFilter); }
            if (channelFilterName != "") { obj.Add("channelFilterName", channelFilterName); }
            if (channelFilterUrlPhoto != "") { obj.Add("channelFilterUrlPhoto", channelFilterUrlPhoto); }
            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }
}
