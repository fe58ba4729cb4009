/*
 * A PasswordEntry that also carries a sender email and an int can-see-password value, both read
 * from keys prefixed "x-".
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SharedPasswordEntry : PasswordEntry
    {
        [JsonProperty("x-sender_email")]
        public string SenderEmail { get; set; }

        [JsonProperty("x-csp")]
        public int CanSeePassword { get; set; }
    }
}
