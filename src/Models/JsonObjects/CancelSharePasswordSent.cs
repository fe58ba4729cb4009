/*
 * Request body for cancelling password shares. It carries user and key fields and a list of guid
 * and recipient pairs, one per share to cancel.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CancelSharePasswordSent : SentJsonObject
    {

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data")]
        public List<CancelSharePasswordItemSent> Data { get; set; }
    }
}
