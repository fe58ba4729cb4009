/*
 * Reply holding a list of integers. The list starts empty, so a missing DATA key leaves it empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SharedPasswordsStateReceived : ReceivedJsonObject
    {
        [JsonProperty("DATA")]
        public List<int> Data { get; set; } = new List<int>();
    }
}
