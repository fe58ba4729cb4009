/*
 * Sets up the application and guards it with a lock screen. At start-up it registers the shared
 * services, view models and pages as single instances in Splat's locator, then chooses the root
 * page and the theme, applies brand-specific password entry settings and loads a bundled text
 * resource into storage. OnStart starts AppCenter for the brand and shows either the PIN unlock
 * page or the welcome page modally. OnSleep records a timestamp, and OnResume compares it with the
 * auto-lock interval to decide whether to lock again. StorageService holds the state that all
 * these methods read and write.
 */
using System;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;

using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using WelsaZa.Dev.Views;

using Splat;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using WelsaZa.Utils;

namespace WelsaZa
{
	/// <summary>
	/// Application root, bound to App.xaml.
	/// </summary>
	[XamlFilePath ("App.xaml")]
	public class App : global::Xamarin.Forms.Application
	{
		/// <summary>
		/// Order matters: App.xaml resources must be loaded before the theme dictionaries are
		/// swapped, and RegisterDependencies must run before any Locator lookup, because MainPage
		/// and StorageService below come from the locator.
		/// </summary>
		public App ()
		{
			InitializeComponent ();
			RegisterDependencies ();

			// The notification manager comes from Xamarin's DependencyService, not from Splat, so
			// it needs no registration in RegisterDependencies.
			DependencyService.Get<INotificationManager>().Initialize();

			// The designer gets a bare new MainPage. At run time the single registered MainPage is
			// wrapped in a NavigationPage, which supplies the Navigation stack that the lifecycle
			// methods push modal pages onto.
			if (Xamarin.Forms.DesignMode.IsDesignModeEnabled) {
				MainPage = new MainPage ();
			} else {
				MainPage = new NavigationPage (Locator.Current.GetService<MainPage>());
			}

			var storage = Locator.Current.GetService<StorageService> ();

			if (!DesignMode.IsDesignModeEnabled) {
				// Clearing first leaves exactly one theme dictionary merged, so keys from the two
				// themes never mix; the DarkTheme flag in storage picks which one is added.
				var dictionaries = Xamarin.Forms.Application.Current.Resources.MergedDictionaries;
				dictionaries.Clear ();

				if (storage.DarkTheme) {
					dictionaries.Add (new DarkTheme ());
				} else {
					dictionaries.Add (new LightTheme ());
				}
			}

			// The brand prefix sets static values shared by every BaseEntry. A prefix other than
			// the three listed leaves both values unchanged.
			switch (DependencyService.Get<IPlatform>().GetBrandConstants().Prefix) {
				case "pp":
					BaseEntry.PasswordPlaceholderType = "1";
					BaseEntry.PasswordIconsUrl = "http://icons.brand-one.example/icon/";
					break;
				case "pel":
					BaseEntry.PasswordPlaceholderType = "2";
					BaseEntry.PasswordIconsUrl = "http://icons.brand-one.example/icon/";
					break;
				case "adw":
					BaseEntry.PasswordPlaceholderType = "3";
					BaseEntry.PasswordIconsUrl = "https://api.brand-two.example/icon/";
					break;
			}

			// The name starts with "WelsaZa", so ReadResource uses it as the full manifest name
			// without searching.
			storage.PopularSites = ReadResource("WelsaZa.Storage.PopularSites.txt");
			// The session id is emptied each time the application object is built.
			storage.SessionId = string.Empty;

		}

		/// <summary>
		/// In the designer this method stops after the base call. Otherwise it starts telemetry and
		/// decides which modal page the user sees first.
		/// </summary>
		protected override void OnStart ()
		{
			base.OnStart ();
			if (DesignMode.IsDesignModeEnabled) {
				return;
			}

			// If no platform service is found, AppCenter is not started, but the lock flow below
			// still runs.
			var platform = DependencyService.Get<IPlatform> ();
			if (platform != null) {
				// Each brand starts AppCenter with Analytics and Crashes under its own app
				// secrets. An unknown prefix leaves AppCenter unstarted.
				switch (platform.GetBrandConstants().Prefix) {
					case "pp":
						AppCenter.Start ("ios=<PP_IOS_APP_SECRET>;android=<PP_ANDROID_APP_SECRET>", typeof (Analytics), typeof (Crashes));
						break;
					case "pel":
						AppCenter.Start ("ios=<PEL_IOS_APP_SECRET>;android=<PEL_ANDROID_APP_SECRET>", typeof (Analytics), typeof (Crashes));
						break;
					case "adw":
						AppCenter.Start ("android=<ADW_ANDROID_APP_SECRET>;ios=<ADW_IOS_APP_SECRET>;", typeof (Analytics), typeof (Crashes));
						break;
				}
			}

			var storageService = Locator.Current.GetService<StorageService> ();
			// The PIN lock applies only when it is enabled and auth data is stored. Up to 3
			// recorded attempts, the unlock page is shown. From 4 on, the PIN is switched off, its
			// data and counter are cleared, and the welcome page is shown instead. For example,
			// PinCodeAttemp 3 still unlocks, while 4 resets.
			if (storageService.PinCodeEnable && !string.IsNullOrEmpty(storageService.PinCodeAuthData))
			{
				if (storageService.PinCodeAttemp <= 3)
				{
					Application.Current.MainPage.Navigation.PushModalAsync(new PinCodePage(PinCodePageType.Unlock, ""));
				}
				else
				{
					Application.Current.MainPage.Navigation.PushModalAsync(new WelcomePage());
					storageService.PinCodeEnable = false;
					storageService.PinCodeAuthData = "";
					storageService.PinCodeAttemp = 0;
				}
			}
			else
			{
				// With no usable PIN, the welcome page is pushed modally over the navigation page.
				Application.Current.MainPage.Navigation.PushModalAsync(new WelcomePage());
			}
		}

		/// <summary>
		/// The sleep time is stored only for a registered user with auto-lock enabled; OnResume
		/// reads it.
		/// </summary>
		protected override void OnSleep ()
		{
			base.OnSleep ();
			if (DesignMode.IsDesignModeEnabled) {
				return;
			}

			var settings = Locator.Current.GetService<SettingsService>();
			var storage = Locator.Current.GetService<StorageService>();

			if (!settings.IsRegisteredUser)
			{
				return;
			}
			if (storage.AutoLockEnable)
			{
				// The time is stored in Unix seconds, so it can be subtracted directly from the
				// current time on resume.
				storage.SleepDateTime = TimeUtils.GetCurrentUnixTimestampSeconds();
			}
		}

		/// <summary>
		/// This repeats the OnStart lock decision, but only after auto-lock has expired.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();
			if (DesignMode.IsDesignModeEnabled) {
				return;
			}

			var settings = Locator.Current.GetService<SettingsService>();
			var storage = Locator.Current.GetService<StorageService>();

			if (!settings.IsRegisteredUser)
			{
				return;
			}
			// AutoLockInterval is in minutes. With 5, the limit is 300 seconds: sleeping at 1000
			// and resuming at 1301 locks, while resuming at 1300 does not. A SleepDateTime of 0
			// means no time was recorded, and nothing locks.
			if (storage.AutoLockEnable && storage.SleepDateTime != 0 && TimeUtils.GetCurrentUnixTimestampSeconds() - storage.SleepDateTime > storage.AutoLockInterval * 60)
			{
				// The PIN attempt rules here match those in OnStart.
				if (storage.PinCodeEnable && !string.IsNullOrEmpty(storage.PinCodeAuthData))
				{
					if (storage.PinCodeAttemp <= 3)
					{
						Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new PinCodePage(PinCodePageType.Unlock, ""));
					}
					else
					{
						Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new WelcomePage());
						storage.PinCodeEnable = false;
						storage.PinCodeAuthData = "";
						storage.PinCodeAttemp = 0;
					}
				}
				else
				{
					Application.Current.MainPage.Navigation.PushModalAsync(new WelcomePage());
				}
			}
		}

		/// <summary>
		/// Each RegisterConstant stores one shared instance. Later constructors fetch earlier
		/// registrations through Locator.Current, so every service must be registered above the
		/// line that resolves it.
		/// </summary>
		private static void RegisterDependencies ()
		{
			Locator.CurrentMutable.RegisterConstant (new StorageService ());
			Locator.CurrentMutable.RegisterConstant (new CryptoService ());
			Locator.CurrentMutable.RegisterConstant (new ApiService ());
			Locator.CurrentMutable.RegisterConstant (new DialogsService ());
			Locator.CurrentMutable.RegisterConstant (new SettingsService (Locator.Current.GetService<CryptoService> ()));
			Locator.CurrentMutable.RegisterConstant (new RowItemsService (Locator.Current.GetService<SettingsService> (), Locator.Current.GetService<StorageService> ()));
			Locator.CurrentMutable.RegisterConstant (new DataService (Locator.Current.GetService<RowItemsService> (), Locator.Current.GetService<ApiService> (), Locator.Current.GetService<CryptoService> (), Locator.Current.GetService<SettingsService> (), Locator.Current.GetService<StorageService> ()));
			Locator.CurrentMutable.RegisterConstant (new AccountService (Locator.Current.GetService<DataService> (), Locator.Current.GetService<ApiService> (), Locator.Current.GetService<CryptoService> (), Locator.Current.GetService<SettingsService> (), Locator.Current.GetService<StorageService> ()));
			Locator.CurrentMutable.RegisterConstant (new SharingService (Locator.Current.GetService<ApiService> (), Locator.Current.GetService<DataService> (), Locator.Current.GetService<CryptoService> (), Locator.Current.GetService<SettingsService> (), Locator.Current.GetService<DialogsService>()));
			Locator.CurrentMutable.RegisterConstant (new PasswordGeneratorService (Locator.Current.GetService<DataService> (), Locator.Current.GetService<CryptoService> (), Locator.Current.GetService<SettingsService> ()));
			Locator.CurrentMutable.RegisterConstant (new TileItemsService (Locator.Current.GetService<SettingsService> (), Locator.Current.GetService<StorageService> ()));


			// The view models are built after all the services they take.
			Locator.CurrentMutable.RegisterConstant(new PasswordsViewModel (Locator.Current.GetService<SharingService> (), Locator.Current.GetService<DataService> (), Locator.Current.GetService<TileItemsService> (), Locator.Current.GetService<RowItemsService> (), Locator.Current.GetService<DialogsService> ()));
			Locator.CurrentMutable.RegisterConstant(new WalletViewModel (Locator.Current.GetService<DataService> (), Locator.Current.GetService<TileItemsService> (), Locator.Current.GetService<RowItemsService> (), Locator.Current.GetService<DialogsService> ()));
			Locator.CurrentMutable.RegisterConstant(new PopularSitesViewModel (Locator.Current.GetService<DataService> (), Locator.Current.GetService<TileItemsService> (), Locator.Current.GetService<RowItemsService> (), Locator.Current.GetService<DialogsService> ()));
		
			// The development service and pages are registered next to the regular ones.
			Locator.CurrentMutable.RegisterConstant (new DevelopmentService ());
			Locator.CurrentMutable.RegisterConstant(new SlidingPanelDevPage());
			Locator.CurrentMutable.RegisterConstant(new DevelopmentPage());
			Locator.CurrentMutable.RegisterConstant(new DesignDevPage());

			// Every page is created once here and shared. MainPage comes last, and the constructor
			// resolves it only after this method returns.
			Locator.CurrentMutable.RegisterConstant(new EmptyPage());
			Locator.CurrentMutable.RegisterConstant(new PopularSitesPage());
			Locator.CurrentMutable.RegisterConstant(new BrowserPage());

			Locator.CurrentMutable.RegisterConstant(new PasswordsPage());
			Locator.CurrentMutable.RegisterConstant(new WalletPage());
			Locator.CurrentMutable.RegisterConstant(new LogoutPage());

			Locator.CurrentMutable.RegisterConstant(new GenerateStrongPasswordPage());
			Locator.CurrentMutable.RegisterConstant(new SettingsPage());          
			Locator.CurrentMutable.RegisterConstant(new MainPage());
		}

		/// <summary>
		/// Names starting with "WelsaZa" are taken as full manifest names. Any other name is
		/// matched by suffix, and Single throws on zero or several matches.
		/// </summary>
		public static string ReadResource (string name)
		{
			var assembly = Assembly.GetExecutingAssembly ();

			// For example, "PopularSites.txt" is matched by suffix against the manifest names,
			// while "WelsaZa.Storage.PopularSites.txt" is used unchanged.
			var resource = name;
			if (!name.StartsWith ("WelsaZa")) {
				resource = assembly.GetManifestResourceNames ().Single (str => str.EndsWith (name));
			}

			// If a full name does not exist, the stream is null and the StreamReader constructor
			// throws ArgumentNullException. Disposing the reader also releases the stream.
			using (var stream = assembly.GetManifestResourceStream (resource))
			using (var reader = new StreamReader (stream))
			{
				return reader.ReadToEnd ();
			}
		}

		/// <summary>
		/// Loads the App.xaml markup into this instance at run time; the constructor calls it
		/// first.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::WelsaZa.App));
		}
	}
}
