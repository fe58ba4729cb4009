/*
 * Base for server replies, adding the error code, error text, OK flag and server timestamp that
 * every reply type inherits.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ReceivedJsonObject : JsonObject
    {
        [JsonProperty("ERROR_CODE")]
        public int ErrorCode { get; set; }

        [JsonProperty("ERROR_TEXT")]
        public string ErrorText { get; set; }

        [JsonProperty("OK")]
        public bool Ok { get; set; }

        [JsonProperty("SERVER_TIMESTAMP")]
        public long ServerTimestamp { get; set; }
    }
}
