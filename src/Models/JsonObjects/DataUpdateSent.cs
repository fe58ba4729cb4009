/*
 * Upload request that sends a batch of DataUpdateItem records for one user and key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataUpdateSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data_list")]
        public List<DataUpdateItem> DataList { get; set; }
    }
}
