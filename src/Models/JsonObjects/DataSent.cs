/*
 * Request body that sends user, key and a timestamp value alongside the inherited base request
 * fields.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }
}
