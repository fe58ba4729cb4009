/*
 * Keeps per-user settings as one stored entry with a fixed DefaultGuid. MakeDefault returns it
 * with update checks turned on and an empty ExpirationShowed. The other flags stay false and
 * PrivateKey stays null. ExpirationShowed holds two long values under "t" and "m".
 */
using System;

using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ExpirationShowed
    {
        [JsonProperty("t")]
        public long t { get; set; }

        [JsonProperty("m")]
        public long m { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UserSettingsEntry : BaseEntry
	{
		public static Guid DefaultGuid { get; } = new Guid("62198f3c-7d4c-48fa-93a6-468ce6034a71");

	    /// <summary>
	    /// ExpirationShowed is created here so the default entry writes "expiration_showed" as an
	    /// object with both values set to 0, rather than null.
	    /// </summary>
	    public static UserSettingsEntry MakeDefault()
	    {
	        return new UserSettingsEntry
	        {
	            Guid = DefaultGuid,
	            Type = TypeUserSettings,
                CheckUpdates = true,
                ExpirationShowed = new ExpirationShowed()
	        };
	    }

		[JsonProperty("passAsText")]
        public bool PassAsText { get; set; }
		
        [JsonProperty("checkUpdates")]
        public bool CheckUpdates { get; set; }
		
        [JsonProperty("hideMobileLink")]
        public bool HideMobileLink { get; set; }


		[JsonProperty("privKey")]
        public string PrivateKey { get; set; }


		[JsonProperty("expiration_showed")]
        public ExpirationShowed ExpirationShowed { get; set; }
    }
}
