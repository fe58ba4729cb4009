/*
 * Server reply to a customization request, carrying a data string and its version number as public
 * fields.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomizationReceived : ReceivedJsonObject
    {
        [JsonProperty("DATA")]
        public string Data;

        [JsonProperty("version")]
        public int Version;
    }
}
