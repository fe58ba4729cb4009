/*
 * Customization request that sends the client's known version as a string.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomizationSent : SentJsonObject
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
