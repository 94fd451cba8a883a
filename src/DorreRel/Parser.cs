/*
 * Turns the loosely typed dictionaries and lists from Json.Deserialize into typed values, and
 * splits url query strings into name/value pairs. Every typed getter goes through getObject and
 * then checks the runtime type of what it finds, so one lookup path decides whether a value is
 * there at all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Reads typed values out of the objects Json.Deserialize gives. A null object, a missing key or a
    /// value of another type gives the default.
    /// </summary>
    public static class Parser {
        public static object getObject(object obj, string key) {
            var dictionary = obj as Dictionary<string, object>;
            // The null key is checked first because Dictionary.TryGetValue throws on a null key; a
            // key that is present with a null value also returns null here.
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out object value)) {
                return null;
            }
            return value;
        }

        public static string getString(object obj, string key, string defaultValue = "") {
            return getObject(obj, key) is string value ? value : defaultValue;
        }

        public static bool getBoolean(object obj, string key, bool defaultValue = false) {
            return getObject(obj, key) is bool value ? value : defaultValue;
        }

        /// <summary>Whole numbers arrive as long, others as double; some values (age) are sent as text.</summary>
        public static int getInt(object obj, string key, int defaultValue = 0) => (int)getLong(obj, key, defaultValue);

        public static long getLong(object obj, string key, long defaultValue = 0) {
            // A null value matches no case and falls through to the default.
            switch (getObject(obj, key)) {
                case long whole: return whole;
                // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                case double number: return (long)number;
                // Integer style rejects a decimal point, so the text "4.5" gives the default,
                // while "42" gives 42.
                case string text: return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed) ? parsed : defaultValue;
            }
            return defaultValue;
        }

        public static float getFloat(object obj, string key, float defaultValue = 0) {
            switch (getObject(obj, key)) {
                case long whole: return whole;
                case double number: return (float)number;
                // Parsing uses the invariant culture, so "1.5" reads as one and a half whatever
                // the device's locale is.
                case string text: return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) ? parsed : defaultValue;
            }
            return defaultValue;
        }

        /// <summary>An array of strings; a missing or non-array value gives an empty array.</summary>
        public static string[] getStringArray(object obj, string key) {
            var list = getObject(obj, key) as List<object>;
            if (list == null) {
                return new string[0];
            }
            var strings = new string[list.Count];
            for (int i = 0; i < list.Count; i++) {
                // Null elements become "", and other elements become invariant text, so a long 5
                // gives "5" and a double 1.5 gives "1.5".
                strings[i] = list[i] == null ? "" : Convert.ToString(list[i], CultureInfo.InvariantCulture);
            }
            return strings;
        }

        /// <summary>A vector sent as its "(x, y, z)" text (see Json.Serialize); anything else gives zero.</summary>
        public static Vector3 getVector3(object obj, string key) {
            // For "(1, 2, 3)", trimming the brackets leaves "1, 2, 3", which splits into three
            // parts that are each trimmed and parsed. A missing key gives "", which splits into
            // one part and so returns zero.
            string text = getString(obj, key).Trim().TrimStart('(').TrimEnd(')');
            string[] parts = text.Split(',');
            if (parts.Length != 3) {
                return Vector3.zero;
            }
            var values = new float[3];
            for (int i = 0; i < 3; i++) {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) {
                    return Vector3.zero;
                }
            }
            return new Vector3(values[0], values[1], values[2]);
        }

        /// <summary>The query parameters of a url, such as the deep link "yas://?c=ID", decoded.</summary>
        public static Dictionary<string, string> getUrlParameters(string url) {
            var parameters = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(url)) {
                return parameters;
            }
            int question = url.IndexOf('?');
            // With no '?', the whole string is read as the query.
            string query = question >= 0 ? url.Substring(question + 1) : url;
            int hash = query.IndexOf('#');
            if (hash >= 0) {
                query = query.Substring(0, hash);
            }
            foreach (string pair in query.Split('&')) {
                if (pair == "") {
                    continue;
                }
                int equals = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(equals >= 0 ? pair.Substring(0, equals) : pair);
                parameters[name] = equals >= 0 ? Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' ')) : "";
            }
            return parameters;
        }

        public static string getStringFromUrlParametersString(string url, string key) {
            return getUrlParameters(url).TryGetValue(key, out string value) ? value : "";
        }
    }
}
