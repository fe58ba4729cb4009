/*
 * Share-state query that sends a user, a key, a list of password guids and a list of email
 * addresses.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SharedPasswordsStateSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data")]
        public List<Guid> Data { get; set; }

        [JsonProperty("emails")]
        public List<string> Emails { get; set; }
    }
}
