/*
 * Server reply carrying a timestamp and a session transfer key, the key as a public field.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataTimestampReceived : ReceivedJsonObject
    {
        [JsonProperty("session_transfer_key")]
        public string SessionTransferKey;

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }
}
