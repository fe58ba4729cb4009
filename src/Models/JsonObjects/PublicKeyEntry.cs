/*
 * A stored entry that holds a single public key string under the JSON key "pubKey".
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PublicKeyEntry : BaseEntry
	{
        [JsonProperty("pubKey")]
        public string PublicKey { get; set; }
	}
}
