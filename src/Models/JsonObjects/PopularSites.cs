/*
 * Request and reply bodies for the popular-sites list. PopularSitesSent carries a version number,
 * and PopularSitesReceived returns the items under "DATA" together with a version.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
	[JsonObject(MemberSerialization.OptIn)]
    public class PopularSitesSent : SentJsonObject
    {
        [JsonProperty("version")]
        public long Version { get; set; }
	}


	[JsonObject(MemberSerialization.OptIn)]
    public class PopularSitesReceived : ReceivedJsonObject
    {
        /// <summary>
        /// Data and Version are public fields, not properties. OptIn still includes them because
        /// they carry JsonProperty. Data stays null when a reply has no "DATA" key.
        /// </summary>
        [JsonProperty("DATA")]
        public List<Item> Data;

        [JsonProperty("version")]
        public int Version;


        [JsonObject(MemberSerialization.OptIn)]
        public class Item
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("username")]
            public string Username { get; set; }

            [JsonProperty("link")]
            public string Link { get; set; }

            [JsonProperty("mobile_link")]
            public string MobileLink { get; set; }

            [JsonProperty("image_link")]
            public string ImageLink { get; set; }
        }
    }
}
