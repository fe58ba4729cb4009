/*
 * Keeps app settings as strings in Xamarin.Essentials SecureStorage, one entry per property, each
 * keyed by its property name through nameof. Every get and set blocks until the storage call
 * finishes, and storage errors are swallowed: a failed write is lost and a failed read gives an
 * empty string. Typed properties store their value's ToString() and parse it back. They fall back
 * to false or 0 when the value is missing or unreadable, except AutoLockInterval, which falls back
 * to 5.
 */
using Xamarin.Essentials;

namespace WelsaZa.Services
{
    public class StorageService
    {
        /// <summary>
        /// Renaming any of these properties changes its storage key, so values saved under the old
        /// name are no longer read.
        /// </summary>
        public string User
        {
            get => GetValue(nameof(User));
            set => SetValue(nameof(User), value);
        }

        public string Temp
        {
            get => GetValue(nameof(Temp));
            set => SetValue(nameof(Temp), value);
        }

        public string UserEmail
        {
            get => GetValue(nameof(UserEmail));
            set => SetValue(nameof(UserEmail), value);
        }

        public string SessionId
        {
            get => GetValue(nameof(SessionId));
            set => SetValue(nameof(SessionId), value);
        }

        /// <summary>
        /// bool.ToString() writes "True" or "False", which bool.TryParse reads back. A missing
        /// value parses as false.
        /// </summary>
        public bool PinCodeEnable
        {
            get
            {
                bool.TryParse(GetValue(nameof(PinCodeEnable)), out var enabled);

                return enabled;
            }
            set => SetValue(nameof(PinCodeEnable), value.ToString());
        }


        public string PinCodeAuthData
        {
            get => GetValue(nameof(PinCodeAuthData));
            set => SetValue(nameof(PinCodeAuthData), value);
        }

        /// <summary>
        /// A missing or unreadable count reads as 0.
        /// </summary>
        public int PinCodeAttemp
        {
            get
            {
                int.TryParse(GetValue(nameof(PinCodeAttemp)), out var attemp);
                return attemp;
            }
            set => SetValue(nameof(PinCodeAttemp), value.ToString());
        }


        public bool ScreenshotsEnable
        {
            get
            {
                bool.TryParse(GetValue(nameof(ScreenshotsEnable)), out var enabled);

                return enabled;
            }
            set => SetValue(nameof(ScreenshotsEnable), value.ToString());
        }

        public bool EmailRemember
        {
            get
            {
                bool.TryParse(GetValue(nameof(EmailRemember)), out var enabled);

                return enabled;
            }
            set => SetValue(nameof(EmailRemember), value.ToString());
        }

        public bool AutoLockEnable
        {
            get
            {
                bool.TryParse(GetValue(nameof(AutoLockEnable)), out var enabled);

                return enabled;
            }
            set => SetValue(nameof(AutoLockEnable), value.ToString());
        }

        /// <summary>
        /// Only a failed parse gives the default: with nothing stored the value is 5, while a
        /// stored "0" parses and returns 0.
        /// </summary>
        public int AutoLockInterval
        {
            get
            {
                return int.TryParse(GetValue(nameof(AutoLockInterval)), out var time) ? time : 5;
            }
            set => SetValue(nameof(AutoLockInterval), value.ToString());
        }

        /// <summary>
        /// A missing or unreadable value reads as 0.
        /// </summary>
        public long SleepDateTime
        {
            get
            {
                long.TryParse(GetValue(nameof(SleepDateTime)), out var sleepDateTime);

                return sleepDateTime;
            }
            set => SetValue(nameof(SleepDateTime), value.ToString());
        }

        public bool OneClickLogin
        {
            get
            {
                bool.TryParse(GetValue(nameof(OneClickLogin)), out var oneClickLogin);
                return oneClickLogin;
            }
            set => SetValue(nameof(OneClickLogin), value.ToString());
        }

        public string PopularSites
        {
            get => GetValue(nameof(PopularSites));
            set => SetValue(nameof(PopularSites), value);
        }

        // ---dev only
        public string DevDataCache
        {
            get => GetValue(nameof(DevDataCache));
            set => SetValue(nameof(DevDataCache), value);
        }

        public string DevEmailCache
        {
            get => GetValue(nameof(DevEmailCache));
            set => SetValue(nameof(DevEmailCache), value);
        }

        public string DevPasswordCache
        {
            get => GetValue(nameof(DevPasswordCache));
            set => SetValue(nameof(DevPasswordCache), value);
        }

        public string DevSaltCache
        {
            get => GetValue(nameof(DevSaltCache));
            set => SetValue(nameof(DevSaltCache), value);
        }

        public bool DevCacheEnabled
        {
            get
            {
                bool.TryParse(GetValue(nameof(DevCacheEnabled)), out var enabled);
                return enabled;
            }
            set => SetValue(nameof(DevCacheEnabled), value.ToString());
        }

        // -- theme
        public bool DarkTheme
        {
            get
            {
                bool.TryParse(GetValue(nameof(DarkTheme)), out var enabled);

                return enabled;
            }
            set => SetValue(nameof(DarkTheme), value.ToString());
        }


        public StorageService()
        {
            const string appSecret = "00000000-0000-0000-0000-000000000000";

            CreateSettings(appSecret);
        }

        public void CreateSettings(string login)
        {
        }

        /// <summary>
        /// Clears every SecureStorage entry of the app, not only the keys this class uses. Errors
        /// are ignored.
        /// </summary>
        public void ClearAllSettings()
        {
            try
            {
                SecureStorage.RemoveAll();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Failures are ignored, so callers cannot tell that a value was not saved.
        /// </summary>
        private void SetValue(string propertyName, string propertyValue)
        {
            try
            {
                // Waits for the write, so a GetValue right after sees the new value; write errors
                // are swallowed.
                SecureStorage.SetAsync(propertyName, propertyValue).Wait();
            }
            catch
            {
            }
        }

        /// <summary>
        /// When no value is stored, GetAsync returns null, so string properties give null for unset
        /// keys but an empty string when the read fails. The parsing getters treat both cases the
        /// same.
        /// </summary>
        private string GetValue(string propertyName)
        {
            try
            {
                return SecureStorage
                    .GetAsync(propertyName)
                    .Result;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
