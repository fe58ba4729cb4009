/*
 * Reads JSON into an existing object and writes objects out as JSON, using a default Newtonsoft
 * JsonSerializer over in-memory strings.
 */
using System.IO;
using Newtonsoft.Json;
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Helpers
{
    public static class JsonExtensions
    {
        public static T PopulateFromJson<T>(this T instance, string json)
        {
            var serializer = new JsonSerializer();
            // Populate sets only the members present in json, and the same instance is returned.
            serializer.Populate(new StringReader(json), instance);
            return instance;
        }

        public static string ToJson(this object instance)
        {
            var writer = new StringWriter();
            var serializer = new JsonSerializer();
            serializer.Serialize(writer, instance);
            return writer.ToString();
        }

        /// <summary>
        /// Chosen for BaseEntry arguments; serializes exactly like the object overload.
        /// </summary>
        public static string ToJson(this BaseEntry instance)
        {
            var writer = new StringWriter();
            var serializer = new JsonSerializer();
            serializer.Serialize(writer, instance);
            return writer.ToString();
        }
    }
}
