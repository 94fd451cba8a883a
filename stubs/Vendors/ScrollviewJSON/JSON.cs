// Stand-in for the SimpleJSON parser that the OSA demo scripts carry under the namespace ScrollviewJSON:
// parsing is handed on to Newtonsoft.Json; a missing key, even deep in a chain, gives a node equal to null.
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScrollviewJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return new JSONNode(null);
            return new JSONNode(JToken.Parse(aJSON));
        }
    }

    public class JSONNode
    {
        // Null for a key or index that is not there.
        readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        bool IsNull => token == null || token.Type == JTokenType.Null;

        public JSONNode this[string aKey] => new JSONNode(token is JObject o && aKey != null ? o[aKey] : null);

        public JSONNode this[int aIndex]
        {
            get
            {
                if (token is JArray a) return new JSONNode(aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);
                if (token is JObject o && aIndex >= 0 && aIndex < o.Count) return new JSONNode(o.Properties().ElementAt(aIndex).Value);
                return new JSONNode(null);
            }
        }

        public int Count => token is JContainer c && !(token is JProperty) ? c.Count : 0;

        // The raw value: a string without quotes, a number or a boolean as JSON writes it, "" for an object or array.
        public string Value
        {
            get
            {
                if (token == null || token is JContainer) return "";
                if (token.Type == JTokenType.String) return (string)token;
                return token.ToString(Formatting.None);
            }
        }

        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;

        public override string ToString() => token == null ? "" : token.ToString(Formatting.None);

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = a is null || a.IsNull;
            bool bNull = b is null || b is JSONNode n && n.IsNull;
            if (aNull || bNull) return aNull && bNull;
            return b is JSONNode other && ReferenceEquals(a.token, other.token);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public override bool Equals(object obj) => this == obj;

        public override int GetHashCode() => token == null ? 0 : token.GetHashCode();
    }
}
