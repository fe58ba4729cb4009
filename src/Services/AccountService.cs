/*
 * Manages the account session: registering, logging in by password or by saved keys, two-factor
 * authentication and logging out. Each flow talks to the server through ApiService with the user
 * name built as PlatformConstants.Prefix, "%", then the email, and derives keys from the password
 * with CryptoService.CreateKeyMaterial. On success the email, a transfer key (PBKDF2 of the
 * password and the server-held salt) and a crypto key (the password with a fixed salt and one
 * iteration) are written to SettingsService, which the register and login methods clear first.
 * Register also creates an RSA key pair and saves it through DataService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelsaZa.Helpers;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using Xamarin.Forms;

namespace WelsaZa.Services
{ 
    /// <summary>
    /// Holds no session state of its own; the logged-in email and keys live in SettingsService, so
    /// any method that reads them depends on an earlier login or register.
    /// </summary>
    public class AccountService
    {
        /// <summary>
        /// Platform helper resolved through the Xamarin.Forms DependencyService when the service is
        /// constructed; only CheckTwoFactorAuthCode uses it, to describe a trusted device.
        /// </summary>
        private IPlatform IPlatform = DependencyService.Get<IPlatform>();
        /// <summary>
        /// Receives every collaborator from the caller; none is checked for null, so a missing
        /// service fails only when a method first uses it.
        /// </summary>
        public AccountService(DataService dataService, ApiService apiService, CryptoService cryptoService, SettingsService settingsService, StorageService storageService)
        {
            DataService = dataService;
            ApiService = apiService;
            CryptoService = cryptoService;
            SettingsService = settingsService;
            StorageService = storageService;
        }

        private DataService DataService { get; set; }

        private ApiService ApiService { get; set; }

        private CryptoService CryptoService { get; set; }

        private SettingsService SettingsService { get; set; }

        private StorageService StorageService { get; set; }

        /// <summary>
        /// Creates a new account: a fresh random salt and the PBKDF2 transfer key (default 200
        /// iterations) are sent to the server, which keeps the salt so later logins can fetch it
        /// with GetSalt and derive the same key.
        /// </summary>
        public async Task Register(string email, string password)
        {
            // Wipes any previous session first, so a failed signup leaves no earlier login stored.
            SettingsService.ClearAllSettings();

            // 32 random bytes as a hex string, because CreateKeyMaterial parses its salt from hex.
            var userSalt = CryptoService.GenerateRandomHex(32);
            var transferKey = CryptoService.CreateKeyMaterial(password, userSalt);

            await ApiService.Signup(new SignupSent
            {
                User = PlatformConstants.Prefix + "%" + email,
                Key = transferKey,
                Salt = userSalt
            }).ConfigureAwait(true);

            // Settings are written only after Signup returns; Execute throws on any server error,
            // so a rejected signup never reaches here.
            SettingsService.Login = email;
            SettingsService.TransferKey = transferKey;
            // The crypto key uses a fixed salt and a single iteration, so the same password always
            // yields the same crypto key; every login path here derives it identically.
            SettingsService.CryptoKey = CryptoService.CreateKeyMaterial(password, "a7c1fc1727f39e8c43062effff213dbd", 1);
            
            // The key pair is created after the session settings are set; the private key goes
            // into the default user settings entry and the public key is saved separately.
            var rsaKeys = await CryptoService.GenerateRSAKeys().ConfigureAwait(true);

            var defaultUserSettingsEntry = UserSettingsEntry.MakeDefault();
            defaultUserSettingsEntry.PrivateKey = rsaKeys.Private;

            await DataService.UpdateData(new List<UserSettingsEntry> { defaultUserSettingsEntry }, "", "").ConfigureAwait(true);
            // The public key is stored under a fixed Guid, the same for every account.
            await DataService.UpdatePublicKey(new PublicKeyEntry { Guid = new Guid("62198f3c-7d4c-48fa-93a6-468ce6034a73"), PublicKey = rsaKeys.Public }).ConfigureAwait(true);
        }

        /// <summary>
        /// Login variant that can reuse a cached salt: when StorageService.DevCacheEnabled is set
        /// and the same email and password were used before, the salt comes from storage instead of
        /// the server. Unlike Login it does not call GetDataTimestamp, so the credentials are not
        /// checked against the server here.
        /// </summary>
        public async Task DevLogin(string email, string password)
        {
            SettingsService.ClearAllSettings();

            SaltReceived devModeSalt = null;

            if(StorageService.DevCacheEnabled)
            {
                // All three conditions must hold; a different email or password, or an empty
                // cached salt, falls through to a fresh fetch that overwrites the cache.
                if(StorageService.DevEmailCache == email && 
                    StorageService.DevPasswordCache == password && 
                    !string.IsNullOrEmpty(StorageService.DevSaltCache))
                {

                    devModeSalt = new SaltReceived().PopulateFromJson(StorageService.DevSaltCache);
                }
                else
                {
                    // Stores the new pair, then fetches the salt and keeps it as serialized JSON
                    // for the next call.
                    StorageService.DevEmailCache = email;
                    StorageService.DevPasswordCache = password;

                    devModeSalt = await ApiService.GetSalt(new SaltSent
                    {
                        User = PlatformConstants.Prefix + "%" + email
                    }).ConfigureAwait(true);

                    StorageService.DevSaltCache = devModeSalt.SerializeToString();
                }                
            }
            else
            {
                devModeSalt = await ApiService.GetSalt(new SaltSent
                {
                    User = PlatformConstants.Prefix + "%" + email
                }).ConfigureAwait(true);
            }

            // Guards against a null salt from either path.
            if (devModeSalt == null)
                throw new Exception("Cache error");

            // 200 iterations equals the CreateKeyMaterial default that Register used, so the
            // derived key matches the one the server stored.
            var transferKey = CryptoService.CreateKeyMaterial(password, devModeSalt.Salt, 200);                

            SettingsService.Login = email;
            SettingsService.TransferKey = transferKey;
            SettingsService.CryptoKey = CryptoService.CreateKeyMaterial(password, "a7c1fc1727f39e8c43062effff213dbd", 1);
        }


        /// <summary>
        /// Password login: fetches the account's salt, rebuilds the transfer key and proves it by
        /// requesting the data timestamp; the session settings are stored only if that request
        /// succeeds.
        /// </summary>
        public async Task Login(string email, string password)
        {
            SettingsService.ClearAllSettings();

            var salt = await ApiService.GetSalt(new SaltSent
            {
                User = PlatformConstants.Prefix + "%" + email
            }).ConfigureAwait(true);

            var transferKey = CryptoService.CreateKeyMaterial(password, salt.Salt, 200);

            // The returned timestamp is discarded; the call acts as a credential check, because
            // Execute throws TwoFactorAuthException, NotAuthorizedException or ServerException
            // when the server reports an error.
            await ApiService.GetDataTimestamp(new DataTimestampSent
            {
                User = PlatformConstants.Prefix + "%" + email,
                Key = transferKey
            }).ConfigureAwait(true);

            SettingsService.Login = email;
            SettingsService.TransferKey = transferKey;
            SettingsService.CryptoKey = CryptoService.CreateKeyMaterial(password, "a7c1fc1727f39e8c43062effff213dbd", 1);
        }

        /// <summary>
        /// Restores a session from keys saved earlier, skipping the salt lookup and derivation; the
        /// transfer key is verified with the server the same way before anything is stored.
        /// </summary>
        public async Task Login(string email, string transferKey, string cryptoKey)
        {
            SettingsService.ClearAllSettings();

            await ApiService.GetDataTimestamp(new DataTimestampSent
            {
                User = PlatformConstants.Prefix + "%" + email,
                Key = transferKey
            }).ConfigureAwait(true);

            SettingsService.Login = email;
            SettingsService.TransferKey = transferKey;
            SettingsService.CryptoKey = cryptoKey;
        }

        /// <summary>
        /// Clears the session settings on a thread-pool thread and resumes on the captured context.
        /// </summary>
        public async Task Logout()
        {
            await Task.Run(() =>
            {
                SettingsService.ClearAllSettings();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Asks the server to send a second-factor code, authenticating with the same transfer key
        /// as Login, and maps the server's Sent field to the channel it reports; alt is passed
        /// through unchanged.
        /// </summary>
        public async Task<TwoFactorAuthType> GetTwoFactorAuthCode(string email, string password, bool alt = false)
        {
            var salt = await ApiService.GetSalt(new SaltSent
            {
                User = PlatformConstants.Prefix + "%" + email
            }).ConfigureAwait(true);

            var twoFactorAuthCodeReceived = await ApiService.GetTwoFactorAuthCode(new TwoFactorAuthCodeSent
            {
                User = PlatformConstants.Prefix + "%" + email,
                Key = CryptoService.CreateKeyMaterial(password, salt.Salt, 200),
                Alt = alt
            }).ConfigureAwait(true);

            // A null or empty Sent means no channel was reported.
            if (String.IsNullOrEmpty(twoFactorAuthCodeReceived.Sent))
                return TwoFactorAuthType.Undefined;

            // Only "1", "3", "5" and "7" map to a channel; "0" and any other string give
            // Undefined, e.g. "2" gives Undefined.
            switch (twoFactorAuthCodeReceived.Sent)
            {
                case "0":
                    return TwoFactorAuthType.Undefined;
                case "1":
                    return TwoFactorAuthType.Email;
                case "3":
                    return TwoFactorAuthType.SMS;
                case "5":
                    return TwoFactorAuthType.AutoCall;
                case "7":
                    return TwoFactorAuthType.GA;
                default:
                    return TwoFactorAuthType.Undefined;
            }
        }

        /// <summary>
        /// Submits the code the user received. The session settings are written before the check
        /// and the request reads its Key back from SettingsService, so they stay set even if the
        /// check throws.
        /// </summary>
        public async Task CheckTwoFactorAuthCode(string email, string password, string confirmCode, string deviceId, bool isTrustedDevice = false)
        {
            var salt = await ApiService.GetSalt(new SaltSent
            {
                User = PlatformConstants.Prefix + "%" + email
            }).ConfigureAwait(true);

            SettingsService.Login = email;
            SettingsService.TransferKey = CryptoService.CreateKeyMaterial(password, salt.Salt, 200);
            SettingsService.CryptoKey = CryptoService.CreateKeyMaterial(password, "a7c1fc1727f39e8c43062effff213dbd", 1);

            if (isTrustedDevice)
            {
                // Device description for the trusted-device record; any exception from the
                // platform helper is caught and replaced by a generic label.
                string platform = "unknown";
                try
                {
                    platform = IPlatform.GetOS() + " - " + IPlatform.GetPhoneModel();
                }
                catch 
                { 
                    platform = "Undefined mobile platform."; 
                }
                // The trusted flow sends the device description as both Platform and TrustedTitle
                // with a literal Browser value; ApiService.CheckTwoFactorAuthCode accepts this
                // request type because it derives from TwoFactorAuthCodeCheckSent.
                await ApiService.CheckTwoFactorAuthCode(new TwoFactorAuthCodeCheckWithTrustedSent
                {
                    User = PlatformConstants.Prefix + "%" + email,
                    Key = SettingsService.TransferKey,
                    DeviceId = deviceId,
                    Code = confirmCode,
                    Browser = "browser",
                    Platform = platform,
                    TrustedTitle = platform
                }).ConfigureAwait(true);
            }
            else
            {
                await ApiService.CheckTwoFactorAuthCode(new TwoFactorAuthCodeCheckSent
                {
                    User = PlatformConstants.Prefix + "%" + email,
                    Key = SettingsService.TransferKey,
                    DeviceId = deviceId,
                    Code = confirmCode,
                }).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Re-derives the transfer key for the stored login and compares the hex string with the
        /// stored one, returning true only on an exact match; SettingsService.Login must already be
        /// set.
        /// </summary>
        public async Task<bool> CheckIsMasterKey(string password)
        {
            var salt = await ApiService.GetSalt(new SaltSent
            {
                User = PlatformConstants.Prefix + "%" + SettingsService.Login
            }).ConfigureAwait(true);

            // No iteration count is passed, so the default 200 applies, matching the explicit 200
            // that Login uses.
            return CryptoService.CreateKeyMaterial(password, salt.Salt) == SettingsService.TransferKey;
        }
    }
}
