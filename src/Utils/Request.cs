using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using WelsaZa.Constants;
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Utils
{
    /// <summary>
    /// Result of one API call. A failed transport leaves Success false and carries the exception.
    /// </summary>
    public class Response
    {
        public bool Success { get; set; }
        public string ResponseString { get; set; }
        public Exception Exception { get; set; }
    }

    public static class Request
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts the object's JSON to the API path under ApiConstants.BaseAddress.
        /// </summary>
        public static async Task<Response> PostAsync(string path, SentJsonObject sentObject)
        {
            try
            {
                var content = new StringContent(sentObject.SerializeToString(), Encoding.UTF8, "application/json");
                using (var message = await client.PostAsync(new Uri(new Uri(ApiConstants.BaseAddress), path), content).ConfigureAwait(false))
                {
                    return new Response
                    {
                        Success = message.IsSuccessStatusCode,
                        ResponseString = await message.Content.ReadAsStringAsync().ConfigureAwait(false),
                    };
                }
            }
            catch (Exception e)
            {
                return new Response { Exception = e };
            }
        }
    }
}
