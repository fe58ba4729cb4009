/*
 * Tests the settings page by driving the running app: creating and removing a PIN, unlocking with
 * it at the next start, wiping it after wrong PINs, auto-lock after sleep, and the remaining
 * switches and links. Each test signs up with a fixed master password, opens the settings, changes
 * values through the page's switch or its view model, then reads the results from StorageService,
 * the platform stub and the page on top. CreatePin is the common route to a stored PIN: it
 * confirms the master password in a dialog, then enters, saves and confirms the PIN on the PIN
 * page. WrongPin chooses a PIN whose derived key makes decryption of the stored sign-in data
 * return an empty string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Constants;
using WelsaZa.Localization;
using WelsaZa.Platform.Stubs;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace WelsaZa.Tests
{
    /// <summary>
    /// Shares the AppFixture of the "App" collection and does not run in parallel with the other
    /// classes in it.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        private const string Password = "Secret-pass-1";
        private const string Pin = "1357";

        private readonly AppFixture fixture;

        public SettingsTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        private StorageService Storage => fixture.Service<StorageService>();

        [Fact]
        public async Task PinSwitchWithTheMasterPasswordCreatesThePin()
        {
            var email = await fixture.SignUp(Password);

            // CreatePin returns the settings page once the PIN is saved.
            var page = CreatePin(Password, Pin);

            Assert.True(Storage.PinCodeEnable);
            Assert.False(string.IsNullOrEmpty(Storage.PinCodeAuthData));
            // The stored sign-in data must not contain the e-mail as plain text.
            Assert.DoesNotContain(email, Storage.PinCodeAuthData);
            Assert.True(page.PinCodeSwitch.IsToggled);
        }

        [Fact]
        public async Task WrongMasterPasswordIsRefused()
        {
            await fixture.SignUp(Password);
            // Turned off first, so switching it on is a change that opens the master password
            // dialog.
            Storage.PinCodeEnable = false;
            var page = OpenSettings();
            fixture.Dialogs.Clear();

            page.PinCodeSwitch.IsToggled = true;
            ViewModelOf(page).MasterPassword = "Wrong-pass-1";
            ViewModelOf(page).ConfirmMasterPasswordCommand.Execute(null);

            fixture.Dialogs.WaitForToast(AppResources.incorrect_password);
            // The dialog closes and the switch falls back to off.
            Assert.False(ViewModelOf(page).CmpModalDialogVisible);
            Assert.False(page.PinCodeSwitch.IsToggled);
            Assert.False(Storage.PinCodeEnable);
            Assert.Same(page, Phone.TopPage);
        }

        [Fact]
        public async Task PinSwitchOffRemovesThePin()
        {
            await fixture.SignUp(Password);
            var page = CreatePin(Password, Pin);

            // Switching the PIN off also asks for the master password.
            page.PinCodeSwitch.IsToggled = false;
            ViewModelOf(page).MasterPassword = Password;
            ViewModelOf(page).ConfirmMasterPasswordCommand.Execute(null);

            AppFixture.WaitUntil(() => !Storage.PinCodeEnable, "the PIN to be turned off");
            Assert.Equal("", Storage.PinCodeAuthData);
            Assert.False(page.PinCodeSwitch.IsToggled);
        }

        [Fact]
        public async Task PinUnlocksAtTheNextStart()
        {
            var email = await fixture.SignUp(Password);
            CreatePin(Password, Pin);
            // The settings are cleared, so the next start can only sign in through the stored PIN
            // data.
            fixture.Service<SettingsService>().ClearAllSettings();

            await fixture.Restart();
            var pinPage = Phone.WaitForPage<PinCodePage>();
            // Turned to landscape and back, the keypad keeps its ten digits.
            AppFixture.WaitUntil(() => AppFixture.Descendants(pinPage).OfType<Button>().Any(button => button.Text == "0"), "the PIN keypad");
            AppFixture.Rotate(pinPage, PhoneDeviceInfo.ScreenHeight, PhoneDeviceInfo.ScreenWidth);
            AppFixture.Rotate(pinPage, PhoneDeviceInfo.ScreenWidth, PhoneDeviceInfo.ScreenHeight);
            // Exactly ten single-character digit buttons, so the rotation neither lost nor
            // duplicated any of them.
            Assert.Equal(10, AppFixture.Descendants(pinPage).OfType<Button>().Count(button => button.Text.Length == 1 && char.IsDigit(button.Text[0])));
            // A wrong PIN first; the right one then clears the count of wrong attempts.
            fixture.Dialogs.Clear();
            TypePin(pinPage, WrongPin());
            pinPage.UnlockCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.error_incorrect_pincode);
            // One wrong attempt is counted before the right PIN resets the count.
            Assert.Equal(1, Storage.PinCodeAttemp);
            TypePin(pinPage, Pin);
            pinPage.UnlockCommand.Execute(null);

            Phone.WaitForPage<PasswordsPage>();
            Assert.Equal(email, fixture.Service<SettingsService>().Login);
            Assert.True(Storage.PinCodeEnable);
            Assert.Equal(0, Storage.PinCodeAttemp);
        }

        [Fact]
        public async Task ThirdWrongPinWipesThePinAndShowsTheLoginPage()
        {
            await fixture.SignUp(Password);
            CreatePin(Password, Pin);
            await fixture.Restart();
            var pinPage = Phone.WaitForPage<PinCodePage>();
            fixture.Dialogs.Clear();
            var wrongPin = WrongPin();

            // The first two wrong attempts each show a toast and stay on the PIN page. The toasts
            // were cleared above, so the toast count equals the attempt number.
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                TypePin(pinPage, wrongPin);
                pinPage.UnlockCommand.Execute(null);
                AppFixture.WaitUntil(() => fixture.Dialogs.Toasts.Count == attempt, "the toast of attempt " + attempt);
                Assert.Equal(AppResources.error_incorrect_pincode, fixture.Dialogs.LastToast);
                Assert.Equal(attempt, Storage.PinCodeAttemp);
                Assert.Same(pinPage, Phone.TopPage);
            }
            // The third wrong attempt wipes the PIN data and the attempt count.
            TypePin(pinPage, wrongPin);
            pinPage.UnlockCommand.Execute(null);

            Phone.WaitForPage<LoginPage>();
            Assert.False(Storage.PinCodeEnable);
            Assert.Equal("", Storage.PinCodeAuthData);
            Assert.Equal(0, Storage.PinCodeAttemp);
        }

        [Fact]
        public async Task AutoLockShowsTheWelcomePageAfterTheInterval()
        {
            await fixture.SignUp(Password);
            Storage.PinCodeEnable = false;
            var page = OpenSettings();

            // One minute, the shortest interval used here.
            EnableAutoLock(page, 1);
            Assert.True(Storage.AutoLockEnable);
            Assert.Equal(1, Storage.AutoLockInterval);
            Assert.Contains("Label: " + string.Format(AppResources.every_n_minutes, 1), Phone.VisibleTexts(page));

            SleepLongerThan(1);

            // With no PIN, the lock shows the welcome page.
            Phone.WaitForPage<WelcomePage>();
        }

        [Fact]
        public async Task AutoLockShowsThePinPageWhenAPinIsSet()
        {
            await fixture.SignUp(Password);
            var page = CreatePin(Password, Pin);
            EnableAutoLock(page, 5);

            SleepLongerThan(5);

            Phone.WaitForPage<PinCodePage>();
        }

        [Fact]
        public async Task ScreenshotsSwitchSetsThePlatform()
        {
            await fixture.SignUp(Password);
            var viewModel = ViewModelOf(OpenSettings());

            // Flips the current value, so a change is made whichever way the switch started.
            var allowed = !viewModel.ScreenshotsEnable;
            viewModel.ScreenshotsEnable = allowed;

            Assert.Equal(allowed, Phone.Platform.ScreenshotsEnabled);
            Assert.Equal(allowed, Storage.ScreenshotsEnable);
        }

        [Fact]
        public async Task EmailRememberingSwitchIsStored()
        {
            await fixture.SignUp(Password);
            var viewModel = ViewModelOf(OpenSettings());

            var remember = !viewModel.EmailRemembering;
            viewModel.EmailRemembering = remember;

            Assert.Equal(remember, Storage.EmailRemember);
        }

        [Fact]
        public async Task OneClickLoginOpensTheAccessibilitySettings()
        {
            await fixture.SignUp(Password);
            var viewModel = ViewModelOf(OpenSettings());
            // A baseline, so the check counts only the opening caused here.
            var opened = Phone.Platform.SettingsOpenedCount;

            var oneClick = !viewModel.OneClickLogin;
            viewModel.OneClickLogin = oneClick;
            // Changing one-click login brings up the accessibility page, and its button opens the
            // device settings.
            var accessibilityPage = Phone.WaitForPage<AccessibilitySettingsPage>();
            AppFixture.Click(accessibilityPage, "Open device settings");

            Assert.Equal(oneClick, Storage.OneClickLogin);
            Assert.Equal(opened + 1, Phone.Platform.SettingsOpenedCount);
        }

        [Fact]
        public async Task HelpAndAboutOpenTheBrandAddresses()
        {
            await fixture.SignUp(Password);
            var page = OpenSettings();

            AppFixture.Click(page, "Help");
            AppFixture.Click(page, "About");
            AppFixture.Click(page, "Send feedback");

            // The three addresses opened last, in the order they were clicked. Help has the
            // current two-letter language code appended.
            var opened = Launcher.Opened.TakeLast(3).Select(uri => uri.ToString());
            Assert.Equal(new[]
            {
                PlatformConstants.Help + CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
                PlatformConstants.Support,
                PlatformConstants.Feedback,
            }, opened);
        }

        [Fact]
        public async Task SettingsShowTheStoredValuesWhenThePageAppears()
        {
            await fixture.SignUp(Password);
            // The page is first shown with these values and then left. The values are changed
            // before it is opened again, so it must reread them each time it appears instead of
            // keeping the first ones.
            Store(false, 5);
            OpenSettings();
            AppFixture.Show(typeof(PasswordsPage));
            Phone.WaitForPage<PasswordsPage>();

            Store(true, 15);
            var page = OpenSettings();

            var texts = Phone.VisibleTexts(page);
            // Exactly five switches, every one of them on.
            Assert.Equal(Enumerable.Repeat("Switch: on", 5), texts.Where(text => text.StartsWith("Switch:")));
            Assert.Contains("Label: " + string.Format(AppResources.every_n_minutes, 15), texts);
            Assert.Contains("Picker: 15", texts);
            Assert.Same(page, Phone.TopPage);
        }

        /// <summary>
        /// Sets every value the page shows. The PIN data is left non-empty only when the PIN is on.
        /// </summary>
        private void Store(bool on, int interval)
        {
            Storage.ScreenshotsEnable = on;
            Storage.EmailRemember = on;
            Storage.OneClickLogin = on;
            Storage.AutoLockEnable = on;
            Storage.AutoLockInterval = interval;
            Storage.PinCodeEnable = on;
            Storage.PinCodeAuthData = on ? "stored" : "";
        }

        private static SettingsPage OpenSettings()
        {
            AppFixture.Show(typeof(SettingsPage));
            return Phone.WaitForPage<SettingsPage>();
        }

        private static SettingsViewModel ViewModelOf(SettingsPage page) => (SettingsViewModel)page.BindingContext;

        /// <summary>
        /// Turns the PIN switch on, confirms the master password and creates the PIN; back on the
        /// settings page.
        /// </summary>
        private SettingsPage CreatePin(string password, string pin)
        {
            // Off first, so switching it on opens the master password dialog.
            Storage.PinCodeEnable = false;
            var page = OpenSettings();
            var viewModel = ViewModelOf(page);
            page.PinCodeSwitch.IsToggled = true;
            Assert.True(viewModel.CmpModalDialogVisible);
            viewModel.MasterPassword = password;
            viewModel.ConfirmMasterPasswordCommand.Execute(null);

            var pinPage = Phone.WaitForPage<PinCodePage>();
            // Records, for each property change of the PIN page, whether it came on the main
            // thread.
            var onMainThread = new List<bool>();
            pinPage.PropertyChanged += (sender, e) => { lock (onMainThread) onMainThread.Add(Phone.IsMainThread); };
            // An extra 9 is typed and then deleted, so the Delete button is exercised and the PIN
            // comes back to its four digits.
            TypePin(pinPage, pin + "9");
            AppFixture.Click(pinPage, "Delete");
            AppFixture.WaitUntil(() => pinPage.PinCodeText == pin, "the last digit deleted");
            // Saving moves the page on to the confirmation step, where the PIN is typed a second
            // time.
            pinPage.SaveCommand.Execute(null);
            AppFixture.WaitUntil(() => pinPage.ConfirmButtonVisible, "the PIN confirmation");
            TypePin(pinPage, pin);
            // What the page shows changed on the main thread, as the digit taps do.
            lock (onMainThread)
                Assert.DoesNotContain(false, onMainThread);
            // Confirming returns to the settings page.
            pinPage.ConfirmCommand.Execute(null);
            return Phone.WaitForPage<SettingsPage>();
        }

        private static void EnableAutoLock(SettingsPage page, int minutes)
        {
            var viewModel = ViewModelOf(page);
            // Off and then on, so a change is raised even if auto-lock was already on.
            viewModel.AutoLock = false;
            viewModel.AutoLock = true;
            // A different interval is chosen first, so choosing the wanted one is a real change;
            // First throws if no interval has that number of minutes.
            viewModel.SelectedInterval = viewModel.Intervals.First(interval => interval.IntervalNumber != minutes);
            viewModel.SelectedInterval = viewModel.Intervals.First(interval => interval.IntervalNumber == minutes);
        }

        /// <summary>
        /// The app goes to sleep and wakes up a second more than the interval later.
        /// </summary>
        private void SleepLongerThan(int minutes)
        {
            fixture.App.SendSleep();
            // Sleeping records SleepDateTime, which must be set for the shift below to mean
            // anything.
            Assert.NotEqual(0, Storage.SleepDateTime);
            // Moved back by the interval plus one, in seconds: for 5 minutes that is 301.
            Storage.SleepDateTime -= minutes * 60 + 1;
            fixture.App.SendResume();
        }

        /// <summary>
        /// A wrong PIN whose key the stored sign-in refuses. By chance (about one key in 256) a
        /// wrong key still finds valid padding and decrypts to garbage, which the page does not
        /// count as a wrong PIN.
        /// </summary>
        private string WrongPin()
        {
            var crypto = fixture.Service<CryptoService>();
            // The candidates are tried in order; First throws if every one of them decrypts to
            // text.
            return new[] { "2468", "8642", "4826" }.First(pin =>
                crypto.DecryptIt(Storage.PinCodeAuthData, crypto.CreateKeyMaterial(crypto.GenerateHashPassword(pin), crypto.GetPinCodeSalt())) == "");
        }

        private static void TypePin(PinCodePage page, string pin)
        {
            foreach (var digit in pin.Select(d => d.ToString()))
            {
                // Waits for each digit's button before clicking it, so a keypad still being laid
                // out is not clicked too soon.
                AppFixture.WaitUntil(() => AppFixture.Descendants(page).OfType<Button>().Any(button => button.Text == digit), "the PIN keypad");
                AppFixture.Click(page, digit);
            }
        }
    }
}
