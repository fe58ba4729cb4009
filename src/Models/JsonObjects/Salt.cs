/*
 * Request and reply for a salt lookup. The user is sent under "user", and the salt comes back as a
 * string under "salt".
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SaltSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class SaltReceived : ReceivedJsonObject
    {
        [JsonProperty("salt")]
        public string Salt { get; set; }
    }
}
