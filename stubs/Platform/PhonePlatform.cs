// Stand-in for the phone head project's IPlatform and INotificationManager services: the clipboard
// is kept in memory, the device id in a file beside the secure storage file, and what the phone
// would do with screenshots, its settings screen and notifications is recorded and printed.
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace WelsaZa.Platform.Stubs
{
    public class PhonePlatform : IPlatform
    {
        string deviceId;

        /// <summary>
        /// Text last copied to the clipboard, null while nothing was copied.
        /// </summary>
        public string Clipboard { get; set; }

        /// <summary>
        /// The last state passed to SetScreenshotsEnable, null while it was never called.
        /// </summary>
        public bool? ScreenshotsEnabled { get; private set; }

        /// <summary>
        /// How many times the platform settings screen was opened.
        /// </summary>
        public int SettingsOpenedCount { get; private set; }

        /// <summary>
        /// How many notifications ShowNotification put up.
        /// </summary>
        public int NotificationsShownCount { get; private set; }

        /// <summary>
        /// File that keeps the device id, so it stays the same across restarts like a phone's.
        /// </summary>
        public string DeviceIdFile { get; set; }

        /// <summary>
        /// Setting WELSAZA_OS, else an Android release.
        /// </summary>
        public string OS { get; set; } = Environment.GetEnvironmentVariable("WELSAZA_OS") ?? "Android 13";

        /// <summary>
        /// Setting WELSAZA_PHONE_MODEL, else a name that says what this phone is.
        /// </summary>
        public string PhoneModel { get; set; } = Environment.GetEnvironmentVariable("WELSAZA_PHONE_MODEL") ?? "Stand-in phone 360x640";

        public BrandConstants Brand { get; set; } = new BrandConstants
        {
            Prefix = "pp",
            Title = "WelsaZa",
            Help = "https://help.welsaza.example/",
            Support = "https://support.welsaza.example/",
            Feedback = "https://feedback.welsaza.example/",
            Tou = "https://welsaza.example/terms/",
            UserNewEncrypt = true,
            GlobalDataVersion = 1,
            SharingEnabled = true,
            LogoSource = "logo.png",
        };

        public PhonePlatform(string deviceIdFile)
        {
            DeviceIdFile = deviceIdFile;
        }

        public void CopyToClipboard(string text)
        {
            Clipboard = text;
            Console.WriteLine($"[clipboard] copied {text?.Length ?? 0} characters");
        }

        /// <summary>
        /// The app's version, which is the version of its shared library.
        /// </summary>
        public Version GetVersion() => typeof(App).Assembly.GetName().Version;

        /// <summary>
        /// Setting WELSAZA_DEVICE_ID, else an id made once and kept in DeviceIdFile.
        /// </summary>
        public string GetDeviceId()
        {
            if (deviceId != null)
            {
                return deviceId;
            }
            deviceId = Environment.GetEnvironmentVariable("WELSAZA_DEVICE_ID");
            if (string.IsNullOrEmpty(deviceId))
            {
                if (File.Exists(DeviceIdFile))
                {
                    deviceId = File.ReadAllText(DeviceIdFile).Trim();
                }
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString("N").Substring(0, 16);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DeviceIdFile)));
                    File.WriteAllText(DeviceIdFile, deviceId);
                }
            }
            return deviceId;
        }

        public string GetOS() => OS;

        public string GetPhoneModel() => PhoneModel;

        public string GetPlatformName() => Device.RuntimePlatform;

        public void SetScreenshotsEnable(bool state)
        {
            ScreenshotsEnabled = state;
            Console.WriteLine($"[platform] screenshots {(state ? "allowed" : "blocked")}");
        }

        public void OpenPlatformSettingsActivity()
        {
            SettingsOpenedCount++;
            Console.WriteLine("[platform] settings screen opened");
        }

        public BrandConstants GetBrandConstants() => Brand;

        /// <summary>
        /// Pressing Home sends the app to the background, which puts it to sleep.
        /// </summary>
        public void SimulateHomeClick()
        {
            Console.WriteLine("[platform] home");
            Application.Current?.SendSleep();
        }

        public void ShowNotification()
        {
            NotificationsShownCount++;
            Console.WriteLine($"[notification] {Brand.Title}");
        }
    }

    /// <summary>
    /// A notification that was scheduled, with the id ScheduleNotification returned.
    /// </summary>
    public class ScheduledNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class PhoneNotificationManager : INotificationManager
    {
        int lastId;

        public event EventHandler NotificationReceived;

        public bool IsInitialized { get; private set; }

        public List<ScheduledNotification> Scheduled { get; } = new List<ScheduledNotification>();

        public void Initialize()
        {
            IsInitialized = true;
        }

        public int ScheduleNotification(string title, string message)
        {
            var notification = new ScheduledNotification { Id = ++lastId, Title = title, Message = message };
            Scheduled.Add(notification);
            Console.WriteLine($"[notification] {title}: {message}");
            return notification.Id;
        }

        public void ReceiveNotification(string title, string message)
        {
            NotificationReceived?.Invoke(this, new NotificationEventArgs { Title = title, Message = message });
        }
    }
}
