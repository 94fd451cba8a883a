/*
 * Holds an action name and its payload, read from a parsed JSON object with action defaulting to
 * "" when the key is absent, and written back as a JSON string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel {
    public class EventData {
        public string action;
        public object data;

        public EventData(object obj = null) {
            if (obj == null) {
                // With no object, both fields stay null rather than "".
                return;
            }
            action = Parser.getString(obj, "action", "");
            data = Parser.getObject(obj, "data");
        }

        public string stringify() {
            var obj = new Dictionary<string, object>();
            obj.Add("action", action);
            obj.Add("data", data);
            return Json.Serialize(obj);
        }
    }
}
