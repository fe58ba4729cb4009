/*
 * Bodies for two-factor codes. One request asks for a code, with an Alt flag, and its reply gives
 * the code type and a sent value. A check request submits the code with a device id. The trusted
 * variant extends the check request, so its JSON holds all four check keys plus platform, trusted
 * title and browser.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TwoFactorAuthCodeSent : SentJsonObject
    {
        [JsonProperty("user")]
        public string User { get; set; }


        [JsonProperty("key")]
        public string Key { get; set; }


        [JsonProperty("alt")]
        public bool Alt { get; set; }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class TwoFactorAuthCodeReceived : ReceivedJsonObject
    {
        /// <summary>
        /// Defaults to the empty string, so a reply without this key leaves it empty rather than
        /// null. An explicit JSON null still sets null.
        /// </summary>
        [JsonProperty("TF_TYPE")]
        public string AuthType { get; set; } = string.Empty;


        /// <summary>
        /// Same empty-string default as AuthType.
        /// </summary>
        [JsonProperty("SENT")]
        public string Sent { get; set; } = string.Empty;
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class TwoFactorAuthCodeCheckSent : SentJsonObject
	{
        [JsonProperty("user")]
        public string User { get; set; }


        [JsonProperty("key")]
        public string Key { get; set; }


        [JsonProperty("did")]
        public string DeviceId { get; set; }


        [JsonProperty("code")]
        public string Code { get; set; }
    }

	
    /// <summary>
    /// It inherits User, Key, DeviceId and Code, and OptIn also applies to those inherited members
    /// because they carry JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TwoFactorAuthCodeCheckWithTrustedSent : TwoFactorAuthCodeCheckSent
    {
        [JsonProperty("platform")]
        public string Platform { get; set; }


        [JsonProperty("trustedTitle")]
        public string TrustedTitle { get; set; }


        [JsonProperty("browser")]
        public string Browser { get; set; }
    }
}
