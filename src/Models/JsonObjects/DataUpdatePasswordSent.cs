/*
 * Update request that adds a new_key value to the usual user, key and data list.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataUpdatePasswordSent : DataUpdateSent
    {
        [JsonProperty("new_key")]
        public string NewKey { get; set; }
    }
}
