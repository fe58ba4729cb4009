/*
 * Server reply listing stored data items. Each Item carries a data string with its iv, update
 * time, status and csp flag, keyed by a guid held as text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataReceived : ReceivedJsonObject
    {
        [JsonProperty("data")]
        public List<Item> Data { get; set; }

        public class Item
        {
            [JsonProperty("data")]
            public string Data { get; set; }

            [JsonProperty("update_date")]
            public long UpdateDate { get; set; }

            [JsonProperty("iv")]
            public string Iv { get; set; }

            [JsonProperty("csp")]
            public int CanSeePassword { get; set; }

            [JsonProperty("status")]
            public int Status { get; set; }

            [JsonProperty("guid")]
            public string GuidString { get; set; }

            /// <summary>
            /// Parses GuidString on every read, so a missing or malformed value yields Guid.Empty
            /// instead of throwing. Setting it writes the standard hyphenated text form.
            /// </summary>
            public Guid Guid
            {
                get
                {
                    return Guid.TryParse(GuidString, out var guid)
                        ? guid
                        : Guid.Empty;
                }
                set { GuidString = value.ToString(); }
            }
        }
    }
}
