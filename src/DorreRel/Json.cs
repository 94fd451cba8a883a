/*
 * Converts between JSON text and plain objects in both directions. Serialize walks a value
 * recursively through writeValue and writeString into one StringBuilder. Deserialize runs the
 * nested Reader, a recursive-descent parser that moves a single cursor through the text, reads
 * exactly one value and then requires that only whitespace remains. Reader reports malformed text
 * by throwing FormatException, which Deserialize turns into a null result, so callers see either a
 * whole value or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// JSON text to and from plain objects. Objects come back as Dictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, whole numbers as long and other numbers as double, then string, bool and null.
    /// Input that is not JSON gives null.
    /// </summary>
    public static class Json {
        /// <summary>
        /// Null input and unreadable text both give null, as does the text "null" itself, so a null
        /// result alone cannot tell them apart.
        /// </summary>
        public static object Deserialize(string json) {
            if (json == null) {
                return null;
            }
            try {
                var reader = new Reader(json);
                object value = reader.readValue();
                reader.skipWhitespace();
                // Text after the value makes the result null: for "truex", expect reads true, the
                // cursor rests on x, and atEnd is false.
                return reader.atEnd ? value : null;
            } catch (FormatException) {
                return null;
            }
        }

        /// <summary>
        /// Dictionaries become objects and lists or arrays become arrays; a Vector3 is written as its
        /// "(x, y, z)" text, which StringUtils.StringToVector3 and Parser.getVector3 read back.
        /// </summary>
        public static string Serialize(object obj) {
            var builder = new StringBuilder();
            writeValue(builder, obj);
            return builder.ToString();
        }

        /// <summary>
        /// Arrays and lists both match IList, so an int[] becomes a JSON array just as a
        /// List&lt;object&gt; does.
        /// </summary>
        static void writeValue(StringBuilder builder, object value) {
            switch (value) {
                case null:
                    builder.Append("null");
                    break;
                case string text:
                    writeString(builder, text);
                    break;
                case bool flag:
                    builder.Append(flag ? "true" : "false");
                    break;
                // Keys are written with ToString, so an int key 3 becomes "3" and reads back as a
                // string key.
                case IDictionary dictionary:
                    builder.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dictionary) {
                        if (!first) {
                            builder.Append(',');
                        }
                        first = false;
                        writeString(builder, entry.Key.ToString());
                        builder.Append(':');
                        writeValue(builder, entry.Value);
                    }
                    builder.Append('}');
                    break;
                case IList list:
                    builder.Append('[');
                    for (int i = 0; i < list.Count; i++) {
                        if (i > 0) {
                            builder.Append(',');
                        }
                        writeValue(builder, list[i]);
                    }
                    builder.Append(']');
                    break;
                // R keeps enough digits for the value to read back the same, e.g. 0.1f is written
                // 0.1; invariant culture keeps the dot as the decimal separator.
                case float single:
                    builder.Append(single.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double number:
                    builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case decimal money:
                    builder.Append(money.ToString(CultureInfo.InvariantCulture));
                    break;
                // Every integer type prints through Convert with invariant culture, so -5 becomes
                // -5 with no group separators.
                case int _:
                case long _:
                case short _:
                case byte _:
                case sbyte _:
                case uint _:
                case ulong _:
                case ushort _:
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                // A Vector3 goes out as a quoted string, so Deserialize hands it back as a string,
                // not a vector.
                case Vector3 vector:
                    writeString(builder, vector.ToString());
                    break;
                // Anything else is quoted ToString text, e.g. a char 'a' becomes "a" and an enum
                // value its name.
                default:
                    writeString(builder, value.ToString());
                    break;
            }
        }

        /// <summary>
        /// Escapes quotes, backslashes and the five named control characters with their short
        /// forms; '/' is written as is, and Reader accepts it both bare and escaped.
        /// </summary>
        static void writeString(StringBuilder builder, string text) {
            builder.Append('"');
            foreach (char c in text) {
                switch (c) {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ') {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        } else {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        /// <summary>
        /// Holds the text and a cursor; each read method starts with position on its opening
        /// character and leaves it just past what it consumed.
        /// </summary>
        class Reader {
            readonly string json;
            int position;

            public Reader(string json) { this.json = json; }

            public bool atEnd => position >= json.Length;

            public void skipWhitespace() {
                while (!atEnd && char.IsWhiteSpace(json[position])) {
                    position++;
                }
            }

            /// <summary>
            /// Consumes one character and throws at the end, so an unclosed string, object or array
            /// fails here rather than reading past the text.
            /// </summary>
            char next() {
                if (atEnd) {
                    throw new FormatException("unexpected end");
                }
                return json[position++];
            }

            void expect(string word) {
                if (string.CompareOrdinal(json, position, word, 0, word.Length) != 0) {
                    throw new FormatException("expected " + word);
                }
                position += word.Length;
            }

            /// <summary>
            /// The first character picks the kind of value; anything else, such as a leading + or
            /// dot, is rejected, e.g. "+1" and ".5" throw FormatException.
            /// </summary>
            public object readValue() {
                skipWhitespace();
                if (atEnd) {
                    throw new FormatException("no value");
                }
                char c = json[position];
                switch (c) {
                    case '{': return readObject();
                    case '[': return readArray();
                    case '"': return readString();
                    case 't': expect("true"); return true;
                    case 'f': expect("false"); return false;
                    case 'n': expect("null"); return null;
                }
                if (c == '-' || char.IsDigit(c)) {
                    return readNumber();
                }
                throw new FormatException("unexpected " + c);
            }

            /// <summary>
            /// An empty object returns at once; otherwise the loop reads a key, a colon and a
            /// value, then needs a comma or a closing brace, so a trailing comma such as {"a":1,}
            /// fails at the key check.
            /// </summary>
            Dictionary<string, object> readObject() {
                var obj = new Dictionary<string, object>();
                position++;
                skipWhitespace();
                if (!atEnd && json[position] == '}') {
                    position++;
                    return obj;
                }
                while (true) {
                    skipWhitespace();
                    if (atEnd || json[position] != '"') {
                        throw new FormatException("expected a key");
                    }
                    string key = readString();
                    skipWhitespace();
                    if (next() != ':') {
                        throw new FormatException("expected :");
                    }
                    // A repeated key overwrites the earlier value, so {"a":1,"a":2} gives a = 2.
                    obj[key] = readValue();
                    skipWhitespace();
                    char c = next();
                    if (c == '}') {
                        return obj;
                    }
                    if (c != ',') {
                        throw new FormatException("expected , or }");
                    }
                }
            }

            /// <summary>
            /// Works the same way as readObject: [] returns empty, [1,2] reads two values, and [1,]
            /// fails because readValue then finds ] and throws.
            /// </summary>
            List<object> readArray() {
                var list = new List<object>();
                position++;
                skipWhitespace();
                if (!atEnd && json[position] == ']') {
                    position++;
                    return list;
                }
                while (true) {
                    list.Add(readValue());
                    skipWhitespace();
                    char c = next();
                    if (c == ']') {
                        return list;
                    }
                    if (c != ',') {
                        throw new FormatException("expected , or ]");
                    }
                }
            }

            /// <summary>
            /// Called with the cursor on the opening quote; characters are copied until an
            /// unescaped quote, and a string that runs to the end throws through next.
            /// </summary>
            string readString() {
                var builder = new StringBuilder();
                position++;
                while (true) {
                    char c = next();
                    if (c == '"') {
                        return builder.ToString();
                    }
                    if (c != '\\') {
                        builder.Append(c);
                        continue;
                    }
                    char escaped = next();
                    switch (escaped) {
                        case '"': case '\\': case '/': builder.Append(escaped); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        // Reads exactly four hex digits as one UTF-16 unit; a surrogate pair
                        // arrives as two escapes appended one after the other, so the pair
                        // rebuilds the character.
                        case 'u':
                            if (position + 4 > json.Length) {
                                throw new FormatException("short \\u escape");
                            }
                            builder.Append((char)int.Parse(json.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            position += 4;
                            break;
                        default:
                            throw new FormatException("bad escape");
                    }
                }
            }

            /// <summary>
            /// Gathers the run of sign, digit, dot and exponent characters, then chooses the type
            /// from that text.
            /// </summary>
            object readNumber() {
                int start = position;
                while (!atEnd && "+-0123456789.eE".IndexOf(json[position]) >= 0) {
                    position++;
                }
                string text = json.Substring(start, position - start);
                // Text with no dot or exponent that fits a long comes back as long, e.g. -12; text
                // too big for a long, such as twenty nines, falls through to double.
                if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long whole)) {
                    return whole;
                }
                // A dot or an exponent gives a double, e.g. 1e3 gives 1000.0; a run like 1-2
                // passes the scan but parses as neither and throws.
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) {
                    return number;
                }
                throw new FormatException("bad number " + text);
            }
        }
    }
}
