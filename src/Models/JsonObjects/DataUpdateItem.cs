/*
 * One record in an update upload: the entry guid, its timestamp, a data string and the iv that
 * goes with it. It derives from JsonObject, not the request base.
 */
using System;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataUpdateItem : JsonObject
    {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("iv")]
        public string Iv { get; set; }
    }
}
