using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    /// <summary>
    /// OptIn serialization with no JsonProperty on PublicKey means this property is never written
    /// to or read from JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublicKeyEntry : BaseEntry
	{
        public string PublicKey { get; set; }
	}
}
