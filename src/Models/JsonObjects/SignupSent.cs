/*
 * Sign-up request body that carries the user, key and salt under "user", "key" and "salt".
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SignupSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }


        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("salt")]
        public string Salt { get; set; }
    }
}
