/*
 * Request and reply for public keys. The request carries the user, key and a list of target users.
 * The reply returns a string-to-string dictionary under "DATA".
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SharingPublicKeyReceived : ReceivedJsonObject
    {
        /// <summary>
        /// Stays null when the reply has no "DATA" key.
        /// </summary>
        [JsonProperty("DATA")]
        public Dictionary<string, string> Data { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SharingPublicKeySent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }


        [JsonProperty("key")]
        public string Key { get; set; }


        [JsonProperty("target_users_list")]
        public List<string> TargetUsersList { get; set; }
    }
}
