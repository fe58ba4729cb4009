/*
 * Base for all JSON models: serializes itself as indented JSON and parses any class type from a
 * string.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonObject
    {
        public virtual string SerializeToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns null for null or empty input and for any parse failure, so callers check for
        /// null instead of catching. JSON nulls are skipped, which keeps property initializers
        /// intact.
        /// </summary>
        public static T DeserializeFromString<T>(string jsonString) where T : class
        {
            if (string.IsNullOrEmpty(jsonString))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch
            {
                return null;
            }
        }
    }
}
