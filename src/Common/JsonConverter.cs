using Newtonsoft.Json;

namespace MiroNex.Common
{
    /// <summary>
    /// The one place that turns settings and auth objects into JSON text and back.
    /// </summary>
    internal static class JsonConverter
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// A deep copy made through JSON text, sharing nothing with the value.
        /// </summary>
        public static T Copy<T>(T value)
        {
            return DeserializeObject<T>(SerializeObject(value));
        }
    }
}
