/*
 * One item of a cancel-share request: the guid of a shared password and the recipient it names.
 */
using System;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CancelSharePasswordItemSent : SentJsonObject
    {
        [JsonProperty("guid")]
        public Guid Id { get; set; }

        [JsonProperty("recipient")]
        public string Recipient { get; set; }
    }
}
