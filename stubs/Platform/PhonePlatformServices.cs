// Stand-in for the platform services that Xamarin.Forms.Forms.Init() installs on a phone
// (Device.PlatformServices, Device.Info): main-thread calls run at once on the phone's main thread
// (see Phone.OnMainThread), a ticker drives animations there, timers and sizes come from this
// process, and views measure as on a 360 x 640 phone screen.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaZa.Platform.Stubs
{
    public class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Folder that GetUserStoreForApplication hands out, the app's private files on a phone.
        /// </summary>
        public string UserStoreFolder { get; set; }

        /// <summary>
        /// Off the phone's main thread, Xamarin.Forms hands what touches the views (bindings, list
        /// changes, animations, layout) to BeginInvokeOnMainThread, as on a phone.
        /// </summary>
        public bool IsInvokeRequired => !Phone.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme the phone's system settings ask for.
        /// </summary>
        public OSAppTheme RequestedTheme { get; set; } = OSAppTheme.Light;

        public PhonePlatformServices(string userStoreFolder)
        {
            UserStoreFolder = userStoreFolder;
        }

        public void BeginInvokeOnMainThread(Action action) => Phone.OnMainThread(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => ToHex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => ToHex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Android's text sizes in scaled pixels for the named sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return typeof(Button).IsAssignableFrom(targetElementType) || typeof(Entry).IsAssignableFrom(targetElementType) ? 16 : 14;
            }
        }

        /// <summary>
        /// The phone names no system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"[platform] could not load {uri}: {(int)response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage(UserStoreFolder);

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[platform] open {uri}");

        /// <summary>
        /// Calls back on the main thread every interval until the callback returns false; a call
        /// never overlaps the one before it.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (Phone.OnMainThread(callback))
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Console.WriteLine("[platform] quit");
            Environment.Exit(0);
        }

        /// <summary>
        /// What a renderer's native view would ask for: text measured at about half its font size
        /// per character and 1.2 font sizes per line, wrapped to the width it is given, touch
        /// targets of Android's 48 units, and lists and web views taking the room they are given.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double available = double.IsInfinity(widthConstraint) ? PhoneDeviceInfo.ScreenWidth : widthConstraint;
            switch (view)
            {
                case Label label:
                    return MeasureText(label.FormattedText?.ToString() ?? label.Text, label.FontSize, widthConstraint,
                        label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap, label.MaxLines);
                case Button button:
                    var buttonText = MeasureText(button.Text, button.FontSize, double.PositiveInfinity, false, 1).Request;
                    return new SizeRequest(new Size(Math.Max(88, buttonText.Width + 32), 48), new Size(48, 48));
                case Editor editor:
                    var editorText = MeasureText(string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text, editor.FontSize, widthConstraint, true, -1).Request;
                    return new SizeRequest(new Size(editorText.Width + 8, Math.Max(48, editorText.Height + 24)));
                case Entry entry:
                    var entryText = MeasureText(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, double.PositiveInfinity, false, 1).Request;
                    return new SizeRequest(new Size(Math.Min(available, entryText.Width + 8), 48));
                case SearchBar searchBar:
                    return new SizeRequest(new Size(available, 48));
                case Picker picker:
                    var pickerText = MeasureText(picker.SelectedItem?.ToString() ?? picker.Title, picker.FontSize, double.PositiveInfinity, false, 1).Request;
                    return new SizeRequest(new Size(Math.Min(available, pickerText.Width + 8), 48));
                case DatePicker _:
                case TimePicker _:
                    return new SizeRequest(new Size(Math.Min(available, 120), 48));
                case Switch _:
                    return new SizeRequest(new Size(52, 48));
                case CheckBox _:
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                case Stepper _:
                    return new SizeRequest(new Size(96, 48));
                case Slider _:
                    return new SizeRequest(new Size(available, 48));
                case ProgressBar _:
                    return new SizeRequest(new Size(available, 4));
                case Image image:
                    return new SizeRequest(image.Source == null || image.Source.IsEmpty ? Size.Zero : new Size(24, 24));
                case ImageButton imageButton:
                    return new SizeRequest(imageButton.Source == null || imageButton.Source.IsEmpty ? Size.Zero : new Size(48, 48));
                default:
                    // Lists, web views and other containers drawn by the platform take the room
                    // they are given, or a screen where the room is unbounded.
                    return new SizeRequest(new Size(available, double.IsInfinity(heightConstraint) ? PhoneDeviceInfo.ScreenHeight : heightConstraint), new Size(40, 40));
            }
        }

        static SizeRequest MeasureText(string text, double fontSize, double widthConstraint, bool wrap, int maxLines)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new SizeRequest(Size.Zero);
            }
            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            double characterWidth = fontSize * 0.5;
            double lineHeight = Math.Ceiling(fontSize * 1.2);
            double width = 0;
            int lines = 0;
            foreach (var line in text.Split('\n'))
            {
                double lineWidth = Math.Ceiling(line.Length * characterWidth);
                int wrapped = wrap && !double.IsInfinity(widthConstraint) && widthConstraint > 0 && lineWidth > widthConstraint
                    ? (int)Math.Ceiling(lineWidth / widthConstraint)
                    : 1;
                width = Math.Max(width, wrapped > 1 ? widthConstraint : lineWidth);
                lines += wrap ? wrapped : 1;
            }
            if (!wrap)
            {
                lines = 1;
                if (!double.IsInfinity(widthConstraint))
                {
                    width = Math.Min(width, widthConstraint);
                }
            }
            if (maxLines > 0)
            {
                lines = Math.Min(lines, maxLines);
            }
            return new SizeRequest(new Size(width, lines * lineHeight), new Size(Math.Min(width, characterWidth), lineHeight));
        }

        static string ToHex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// The display's frame clock: while animations run it signals them about every 16 ms, on the
    /// main thread.
    /// </summary>
    public class PhoneTicker : Ticker
    {
        Timer timer;
        volatile bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            if (timer == null)
            {
                timer = new Timer(_ => Tick());
            }
            timer.Change(16, Timeout.Infinite);
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }

        void Tick()
        {
            if (!enabled)
            {
                return;
            }
            Phone.OnMainThread(() => SendSignals());
            if (enabled)
            {
                timer.Change(16, Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// A phone screen of 360 x 640 units at a scale of 3 pixels per unit, held upright.
    /// </summary>
    public class PhoneDeviceInfo : DeviceInfo
    {
        public const double ScreenWidth = 360;
        public const double ScreenHeight = 640;
        public const double Scale = 3;

        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(ScreenWidth * Scale, ScreenHeight * Scale);

        public override Size ScaledScreenSize => new Size(ScreenWidth, ScreenHeight);

        public override double ScalingFactor => Scale;
    }

    /// <summary>
    /// The app's private files, kept in a folder of this machine.
    /// </summary>
    public class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;

        public PhoneIsolatedStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));

        string FullPath(string path) => Path.Combine(root, path);
    }
}
