/*
 * Holds a single video URL and converts it to and from a dictionary and a JSON string. An empty
 * url is left out of the dictionary, and parse reads a missing key back as "", so an empty value
 * survives a round trip.
 */
using DorreRel;
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel {
    public class Video {
        public string url = "";

        public Video(Dictionary<string, object> obj = null) { if (obj != null) { parse(obj); } }
        /// <summary>
        /// The copy goes through the dictionary, so it gets its own url field.
        /// </summary>
        public Video(Video video) { parse(video.getDictionary()); }

        public void parse(Dictionary<string, object> obj) {
            url = Parser.getString(obj, "url", "");
        }

        public Dictionary<string, object> getDictionary() {
            var obj = new Dictionary<string, object>();
            if (url != "") { obj.Add("url", url); }
            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }
}
