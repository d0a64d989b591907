// Stand-in for the System.Net.Json library: JsonTextParser.Parse(string) gives a JsonObject,
// the parsing handed on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    public class JsonObject
    {
        readonly JToken token;
        internal JsonObject(JToken token) { this.token = token; }

        // The member of an object by name, or null when it has none.
        public JsonObject this[string name] => token[name] == null ? null : new JsonObject(token[name]);

        // A number, string or boolean; null for an object or an array.
        public object Value => (token as JValue)?.Value;

        public override string ToString() => token.ToString();
    }

    public class JsonTextParser
    {
        public JsonObject Parse(string text) => new JsonObject(JToken.Parse(text));
    }
}
