using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalrotor.Core.Helpers
{
    /// <summary>
    /// Reads and sets single keys of the JSON objects kept as ExtJson strings; an empty string is
    /// an empty object.
    /// </summary>
    public static class JsonExtHelper
    {
        public static T FromJson<T>(this string json, string key)
        {
            var token = Parse(json)[key];
            return token == null ? default(T) : token.ToObject<T>();
        }

        public static string UpdateJson(string json, string key, object value)
        {
            var obj = Parse(json);
            obj[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            return obj.ToString(Formatting.None);
        }

        private static JObject Parse(string json)
        {
            return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
        }
    }
}
