/*
 * Request body that sends only user and key on top of the base request fields.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MultiplePasswordsSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }
    }
}
