/*
 * Base for request bodies, exposing a device id obtained from the platform service.
 */
using Newtonsoft.Json;
using WelsaZa.Platform;
using Xamarin.Forms;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SentJsonObject : JsonObject
    {
        private static string _deviceId = string.Empty;

        [JsonProperty("did")]
        public static string DeviceId
        {
            // The id is cached after the first nonempty result. While the platform service is
            // missing or returns nothing, each read asks again and yields an empty or null value.
            get
            {
                if (!string.IsNullOrEmpty(_deviceId))
                    return _deviceId;
                var platform = DependencyService.Get<IPlatform>();
                if (platform != null)
                    _deviceId = platform.GetDeviceId();
                return _deviceId;
            }
        }
    }
}
