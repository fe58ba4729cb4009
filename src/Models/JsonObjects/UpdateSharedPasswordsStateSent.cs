/*
 * Request body that sends the user, the key and a string-to-string map under "data". The map is
 * written as a JSON object keyed by its strings.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UpdateSharedPasswordsStateSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data")]
        public Dictionary<string, string> Data { get; set; }
    }
}
