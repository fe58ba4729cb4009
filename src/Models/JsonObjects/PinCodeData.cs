/*
 * Carries a login and a password as a JSON object with the keys "login" and "password".
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PinCodeData
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
