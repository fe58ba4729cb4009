/*
 * Sends typed requests to the server and turns failures into exceptions. Each public endpoint
 * method passes its route name to Execute, which posts the request object through
 * Request.PostAsync, deserializes the reply into the requested type and throws unless the reply
 * reports success. GetTimestampSec estimates server time by fetching it once, remembering its
 * offset from the local monotonic clock, and adding that offset on later calls.
 */
using System;
using System.Threading.Tasks;

using WelsaZa.Utils;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Exceptions;

namespace WelsaZa.Services
{
    /// <summary>
    /// Its only state is the cached server clock offset; each request is otherwise independent.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// Server time minus local uptime, set on the first GetTimestamp call and reused
        /// afterwards; null until then.
        /// </summary>
        private TimeSpan? ServerTimeDelta;

        /// <summary>
        /// Route names go to Request.PostAsync unchanged; the sharing and two-factor routes carry a
        /// path prefix.
        /// </summary>
        public async Task<MultiplePasswordsRecieved> SendExtensionLinks(MultiplePasswordsSent multiplePasswordsSent)
        {
            return await Execute<MultiplePasswordsRecieved>("send_extension_links", multiplePasswordsSent);
        }

        public async Task<SaltReceived> GetSalt(SaltSent saltSent)
        {
            return await Execute<SaltReceived>("get_salt", saltSent);
        }

        public async Task<DataTimestampReceived> GetDataTimestamp(DataTimestampSent dataTimestampSent)
        {
            return await Execute<DataTimestampReceived>("data_timestamp", dataTimestampSent);
        }

        public async Task<DataReceived> GetData(DataSent dataSent)
        {
            return await Execute<DataReceived>("data_get", dataSent);
        }

        public async Task<ReceivedJsonObject> UpdateData(DataUpdateSent dataUpdateSent)
        {
            return await Execute<ReceivedJsonObject>("data_update", dataUpdateSent);
        }

        public async Task<CustomizationReceived> GetCustomization(CustomizationSent customizationSent)
        {
            return await Execute<CustomizationReceived>("get_customizations", customizationSent);
        }

        public async Task<PopularSitesReceived> GetPopularSites(PopularSitesSent popularSitesSent)
        {
            return await Execute<PopularSitesReceived>("get_popular_sites", popularSitesSent);
        }

        public async Task<ReceivedJsonObject> Signup(SignupSent signupSent)
        {
            return await Execute<ReceivedJsonObject>("signup", signupSent);
        }

        public async Task<ReceivedJsonObject> UpdateSharedPasswordsState(UpdateSharedPasswordsStateSent updateSharedPasswordsStateSent)
        {
            return await Execute<ReceivedJsonObject>("sharing/update_status", updateSharedPasswordsStateSent);
        }

        public async Task<ReceivedJsonObject> SharePassword(SharePasswordSent sharePasswordSent)
        {
            return await Execute<ReceivedJsonObject>("sharing/share", sharePasswordSent);
        }

        public async Task<SharingPublicKeyReceived> GetSharingPublicKey(SharingPublicKeySent sharingPublicKeySent)
        {
            return await Execute<SharingPublicKeyReceived>("sharing/get_pub", sharingPublicKeySent);
        }

        public async Task<SharedPasswordsStateReceived> GetSharedPasswordsState(SharedPasswordsStateSent sharedPasswordsStateSent)
        {
            return await Execute<SharedPasswordsStateReceived>("sharing/get_status", sharedPasswordsStateSent);
        }

        public async Task<ReceivedJsonObject> CancelSharePassword(CancelSharePasswordSent cancelSharePassword)
        {
            return await Execute<ReceivedJsonObject>("sharing/cancel_share", cancelSharePassword);
        }

        public async Task<TwoFactorAuthCodeReceived> GetTwoFactorAuthCode(TwoFactorAuthCodeSent twoFactorAuthCodeSent)
        {
            return await Execute<TwoFactorAuthCodeReceived>("tf/tf_send", twoFactorAuthCodeSent);
        }

        public async Task<ReceivedJsonObject> CheckTwoFactorAuthCode(TwoFactorAuthCodeCheckSent twoFactorAuthCodeCheckSent)
        {
            return await Execute<ReceivedJsonObject>("tf/tf_check", twoFactorAuthCodeCheckSent);
        }

        /// <summary>
        /// T must derive from ReceivedJsonObject so Ok, ErrorCode and ErrorText can be checked, and
        /// must have a parameterless constructor. The parsed object is returned only when Ok is
        /// true; every failure path throws.
        /// </summary>
        public async Task<T> Execute<T>(string apiUrl, SentJsonObject sentObject) where T : ReceivedJsonObject, new()
        {
            Response response = await Request.PostAsync(apiUrl, sentObject).ConfigureAwait(true);

            // A transport failure rethrows the exception carried by the response when there is
            // one; otherwise, including a null response or an empty body, a ServerException with
            // code 0 is thrown.
            if (response == null || !response.Success || String.IsNullOrEmpty(response.ResponseString))
            {
                if (response?.Exception != null)
                    throw response.Exception;
                throw new ServerException(0, "Request failed");
            }

            // A body that does not parse into T yields null and is also reported as a
            // ServerException with code 0.
            var responseObject = JsonObject.DeserializeFromString<T>(response.ResponseString);
            if (responseObject == null)
                throw new ServerException(0, "Response parse failed");

            if (!responseObject.Ok)
            {
                // Two server error codes get their own exception types so callers can react to a
                // missing second factor or a not-authorized reply; every other code keeps its
                // number in ServerException.
                switch (responseObject.ErrorCode)
                {
                    case ServerException.TwoFactorAuthNeedCode:
                        throw new TwoFactorAuthException(responseObject.ErrorText);
                    case ServerException.NotAuthorizedCode:
                        throw new NotAuthorizedException(responseObject.ErrorText);
                    default:
                        throw new ServerException(responseObject.ErrorCode, responseObject.ErrorText);
                }
            }

            return responseObject;
        }

        /// <summary>
        /// Whole seconds of estimated server time; the cast truncates toward zero.
        /// </summary>
        public async Task<long> GetTimestampSec()
        {
            var timestamp = await GetTimestamp().ConfigureAwait(true);
            return (long)timestamp.TotalSeconds;
        }

        private async Task<TimeSpan> GetTimestamp()
        {
            // Only the first call reaches the server; the customization request sends the largest
            // int as its version and uses only ServerTimestamp from the reply.
            if (ServerTimeDelta == null)
            {
                var customization = await GetCustomization(new CustomizationSent { Version = $"{int.MaxValue}" }).ConfigureAwait(true);
                // Example: the server reports 1000 s while uptime is 50 s, so the delta is 950 s;
                // a later call at uptime 80 s returns 1030 s.
                ServerTimeDelta = TimeSpan.FromSeconds(customization.ServerTimestamp) - UpTime;
            }

            return UpTime + ServerTimeDelta.Value;
        }

        /// <summary>
        /// Seconds derived from Stopwatch ticks; the clock is monotonic, so device clock changes do
        /// not affect the offset, but its zero point is arbitrary, which is why only the difference
        /// to server time is kept.
        /// </summary>
        private TimeSpan UpTime
        {
            get
            {
                return TimeSpan.FromSeconds((double)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency);
            }
        }
    }
}
