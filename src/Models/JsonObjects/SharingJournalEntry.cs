/*
 * One journal entry of sharing states. With maps each Guid to a list of SenderState records, and
 * By maps each Guid to a single ReceiverState. MakeDefault builds the entry with the fixed
 * DefaultGuid, the sharing-journal type, the given time and empty dictionaries.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    /// <summary>
    /// There is no JsonObject attribute here, so serialization falls back to opt-out mode. Public
    /// instance members are written unless ignored, and the static DefaultGuid is not.
    /// </summary>
    public class SharingJournalEntry : BaseEntry
	{
		public static Guid DefaultGuid { get; } = new Guid("62198f3c-7d4c-48fa-93a6-468ce6034a74");

	    public static SharingJournalEntry MakeDefault(long timestamp)
	    {
	        // Both dictionaries start empty rather than null, so callers can add to them at once.
	        // A deserialized entry lacking "With" or "By" would leave that property null.
	        return new SharingJournalEntry
	        {
	            Guid = DefaultGuid,
	            Type = TypeSharingJournal,
	            Time = timestamp,
                With = new Dictionary<Guid, List<SenderState>>(),
                By = new Dictionary<Guid, ReceiverState>(),
	        };
	    }

		/// <summary>
		/// Guid keys are written as their string form, because JSON object keys must be strings.
		/// </summary>
		[JsonProperty("With")]
        public Dictionary<Guid, List<SenderState>> With { get; set; }

		[JsonProperty("By")]
        public Dictionary<Guid, ReceiverState> By { get; set; }

		public class SenderState
		{
		    [JsonProperty("user")]
            public string User { get; set; }

		    [JsonProperty("state")]
            public int State { get; set; }
        }

        public class ReceiverState
        {
            [JsonProperty("user")]
            public string User { get; set; }

            [JsonProperty("allowSeePwd")]
            public int AllowSeePwd { get; set; }

            [JsonProperty("update_date")]
            public long UpdateDate { get; set; }

            [JsonProperty("time")]
            public long Time { get; set; }

            [JsonProperty("state")]
            public int State { get; set; }
        }
    }
}
