// Replacement for SimpleJSON: a thin layer on Newtonsoft's JToken. A missing key gives an empty
// node (Value "", AsInt 0).
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal JToken token;

        public static JSONNode Parse(string text) { return Wrap(JToken.Parse(text)); }

        internal static JSONNode Wrap(JToken token)
        {
            var node = token is JObject ? new JSONClass() : token is JArray ? new JSONArray() : new JSONNode();
            node.token = token;
            return node;
        }

        public JSONNode this[string key]
        {
            get { return Wrap((token as JObject)?[key]); }
        }

        public string Value
        {
            get
            {
                if (token == null || token.Type == JTokenType.Null) return "";
                return token is JValue v ? System.Convert.ToString(v.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
            }
        }

        public int AsInt { get { int.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var i); return i; } }
        public double AsDouble { get { double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d); return d; } }
        public float AsFloat { get { return (float)AsDouble; } }
        public bool AsBool { get { bool.TryParse(Value, out var b); return b; } }
        public JSONClass AsObject { get { return this as JSONClass; } }
        public JSONArray AsArray { get { return this as JSONArray; } }

        public override string ToString() { return token == null ? "" : token.ToString(Formatting.None); }
    }

    public class JSONClass : JSONNode { }

    public class JSONArray : JSONNode { }
}
