/*
 * Request body for sharing items. SharePasswordSent carries the user, key, an int csp value and a
 * message, plus a list of SharePasswordItemSent records. Each record pairs an item Guid with a
 * data string and one recipient.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SharePasswordItemSent : SentJsonObject
	{
        /// <summary>
        /// The Guid is written as a JSON string in the standard hyphenated form.
        /// </summary>
        [JsonProperty("guid")]
        public Guid Id { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("recipient")]
        public string Recipient { get; set; }
	}


	[JsonObject(MemberSerialization.OptIn)]
    public class SharePasswordSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }


		[JsonProperty("key")]
        public string Key { get; set; }


		[JsonProperty("csp")]
        public int CSP { get; set; }


		[JsonProperty("message")]
        public string Message { get; set; }


		[JsonProperty("data")]
        public List<SharePasswordItemSent> Data { get; set; }
    }
}
