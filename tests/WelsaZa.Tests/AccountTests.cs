/*
 * End-to-end tests of the account flows: sign-up, login, two-factor sign-in, logout, linking other
 * devices and changing the master password. Each test drives the app's pages through their
 * commands, waits for pages with Phone.WaitForPage and for toasts through fixture.Dialogs, and
 * then checks both what the phone shows and what the server keeps in fixture.State. The server
 * state is only read or changed under a lock on that object, because the server's request handlers
 * hold the same lock while they run. Tests that need the welcome page restart the app through
 * OpenFromWelcome instead of building a new one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform.Stubs;
using WelsaZa.Services;
using WelsaZa.Views;
using Xamarin.Forms;
using Xunit;

namespace WelsaZa.Tests
{
    /// <summary>
    /// xUnit gives every class in the "App" collection the same AppFixture and runs those classes
    /// one after another, not in parallel.
    /// </summary>
    [Collection("App")]
    public class AccountTests
    {
        private const string TwoFactorPassword = "Second-factor-1";
        /// <summary>
        /// The server keys users by the app's "pp%" prefix plus the e-mail, and the fixture's
        /// TwoFactorEmail is an account for which the server requires two-factor.
        /// </summary>
        private static readonly string TwoFactorUser = "pp%" + AppFixture.TwoFactorEmail;

        private readonly AppFixture fixture;

        public AccountTests(AppFixture fixture)
        {
            this.fixture = fixture;
            // The same fixture is passed to every test in the collection, so dialogs recorded by
            // earlier tests are cleared before each test starts.
            fixture.Dialogs.Clear();
        }

        private StorageService Storage => fixture.Service<StorageService>();
        private SettingsService Settings => fixture.Service<SettingsService>();
        private MainPage Main => fixture.Service<MainPage>();

        [Fact]
        public async Task CreateAccountShowsThePasswordsPageWithTheLoginInTheMenu()
        {
            var email = NewEmail();
            var register = await OpenFromWelcome<RegisterPage>(welcome => welcome.CreateAccountCommand);
            register.Email = email;
            register.SecurePasswordViewModel.Password = "Secret-pass-1";
            register.CreateAccountCommand.Execute(null);
            var confirm = Phone.WaitForPage<PasswordConfirmPage>();
            confirm.PasswordConfirm = "Secret-pass-1";
            confirm.CreateAccountCommand.Execute(null);

            // The register and confirm pages were modal, so an empty modal stack shows that they
            // closed over the passwords page.
            Phone.WaitForPage<PasswordsPage>();
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            Assert.Contains("Label: " + email, Phone.VisibleTexts(Main.Flyout));
            lock (fixture.State)
            {
                // A public key and the default settings item on the server show that the client
                // uploaded both during sign-up; data_update stores the public-key item on the
                // account rather than among the items.
                var account = fixture.State.Accounts["pp%" + email];
                Assert.NotNull(account.PublicKey);
                Assert.True(fixture.State.ItemsOf(account.User).ContainsKey(UserSettingsEntry.DefaultGuid.ToString()));
            }
        }

        [Fact]
        public async Task CreateAccountWithAnInvalidEmailOrADifferentConfirmationCreatesNothing()
        {
            var email = NewEmail();
            var register = await OpenFromWelcome<RegisterPage>(welcome => welcome.CreateAccountCommand);
            register.Email = "not-an-email";
            register.SecurePasswordViewModel.Password = "Secret-pass-1";
            register.CreateAccountCommand.Execute(null);
            // The malformed address is refused in the app itself, so the register page stays on
            // top and nothing reaches the server.
            fixture.Dialogs.WaitForToast(AppResources.invalid_email);
            Assert.Same(register, Phone.TopPage);

            register.Email = email;
            register.CreateAccountCommand.Execute(null);
            var confirm = Phone.WaitForPage<PasswordConfirmPage>();
            confirm.PasswordConfirm = "Secret-pass-2";
            // The confirmation differs from the password typed on the register page, so the
            // confirm page refuses it.
            confirm.CreateAccountCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.incorrect_password);
            Assert.Same(confirm, Phone.TopPage);
            // Neither attempt may leave an account behind, whether for the malformed address or
            // for the valid one.
            lock (fixture.State)
                Assert.DoesNotContain(fixture.State.Accounts.Keys, user => user.EndsWith("%not-an-email") || user.EndsWith("%" + email));
        }

        [Fact]
        public async Task CreateAccountWithARegisteredEmailShowsTheServersError()
        {
            var email = await fixture.SignUp();
            var register = await OpenFromWelcome<RegisterPage>(welcome => welcome.CreateAccountCommand);
            register.Email = email;
            register.SecurePasswordViewModel.Password = "Other-pass-1";
            register.CreateAccountCommand.Execute(null);
            var confirm = Phone.WaitForPage<PasswordConfirmPage>();
            confirm.PasswordConfirm = "Other-pass-1";
            confirm.CreateAccountCommand.Execute(null);

            // The signup handler's error text for an existing user string reaches the user
            // unchanged as the toast.
            fixture.Dialogs.WaitForToast($"User pp%{email} is already registered");
            Assert.Same(confirm, Phone.TopPage);
        }

        [Fact]
        public async Task LogInShowsThePasswordsPageAndRemembersTheEmail()
        {
            var email = await fixture.SignUp();
            // With EmailRemember on, the e-mail used here should fill the entry of the next login
            // page, which is checked below.
            Storage.EmailRemember = true;
            var login = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
            login.Email = email;
            login.Password = "Secret-pass-1";
            login.LoginCommand.Execute(null);

            Phone.WaitForPage<PasswordsPage>();
            // Closing the modal pages can finish after the passwords page appears, so the test
            // waits for the modal stack to empty.
            AppFixture.WaitUntil(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0, "the welcome and login pages to close");
            Assert.Contains("Label: " + email, Phone.VisibleTexts(Main.Flyout));

            var next = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
            Assert.Contains("Entry: " + email, Phone.VisibleTexts(next));
        }

        [Fact]
        public async Task LogInWithAnEmptyFieldOrAWrongPasswordShowsItsToast()
        {
            var email = await fixture.SignUp();
            // With EmailRemember off, the login page starts with an empty e-mail, so the first
            // attempt fails on the e-mail check.
            Storage.EmailRemember = false;
            var login = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
            login.Password = "Secret-pass-1";
            login.LoginCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.invalid_email);

            login.Email = email;
            login.Password = "";
            login.LoginCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.incorrect_password);

            login.Password = "Wrong-pass-1";
            login.LoginCommand.Execute(null);
            // The server's Auth compares the key derived from this password with the stored one
            // and refuses the request when they differ.
            fixture.Dialogs.WaitForToast(AppResources.wrong_password);
            Assert.Same(login, Phone.TopPage);
        }

        [Fact]
        public async Task TwoFactorSignInAsksForTheSentCode()
        {
            var page = await LogInToTwoFactorAccount();
            // tf/tf_send stored the code it generated under this user, so the test reads it from
            // the server instead of from an e-mail.
            page.ConfirmCode = TwoFactorCode();
            page.ConfirmCommand.Execute(null);

            Phone.WaitForPage<PasswordsPage>();
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            Assert.Contains("Label: " + AppFixture.TwoFactorEmail, Phone.VisibleTexts(Main.Flyout));
        }

        [Fact]
        public async Task TwoFactorRefusesAnEmptyOrWrongCode()
        {
            var page = await LogInToTwoFactorAccount();
            // An empty code never equals the stored six-digit code, so tf/tf_check answers with
            // its error text.
            page.ConfirmCommand.Execute(null);
            fixture.Dialogs.WaitForToast("Wrong two-factor code");

            // Clearing the dialogs means the next wait must see a new toast, not the one from the
            // empty attempt.
            fixture.Dialogs.Clear();
            // The chosen code is certain to differ from the real one; for example, if the server
            // sent 000000, the test sends 111111.
            page.ConfirmCode = TwoFactorCode() == "000000" ? "111111" : "000000";
            page.ConfirmCommand.Execute(null);
            fixture.Dialogs.WaitForToast("Wrong two-factor code");
            Assert.Same(page, Phone.TopPage);
        }

        [Fact]
        public async Task TwoFactorOnATrustedDeviceIsNotAskedAgain()
        {
            // The finally block removes the trusted device, so later tests that log in to the same
            // shared account are asked for a code again.
            try
            {
                var page = await LogInToTwoFactorAccount();
                // tf/tf_check records the device id as trusted only when the request includes a
                // trusted title or platform, which this checkbox is expected to add.
                page.IsTrustedDevice = true;
                page.ConfirmCode = TwoFactorCode();
                page.ConfirmCommand.Execute(null);
                Phone.WaitForPage<PasswordsPage>();
                lock (fixture.State)
                    Assert.Contains(Phone.Platform.GetDeviceId(), fixture.State.Accounts[TwoFactorUser].TrustedDevices);

                var login = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
                login.Email = AppFixture.TwoFactorEmail;
                login.Password = TwoFactorPassword;
                login.LoginCommand.Execute(null);
                // On a trusted device, data_timestamp does not demand two-factor, so the login
                // goes straight to the passwords page.
                Phone.WaitForPage<PasswordsPage>();
                // tf/tf_check removed the used code, so any entry now would mean that tf/tf_send
                // ran again.
                lock (fixture.State)
                    Assert.False(fixture.State.TwoFactorCodes.ContainsKey(TwoFactorUser), "a code was sent again");
            }
            finally
            {
                lock (fixture.State)
                    fixture.State.Accounts[TwoFactorUser].TrustedDevices.Clear();
            }
        }

        [Fact]
        public async Task LogoutClearsTheSessionAndThePinAndShowsTheWelcomePage()
        {
            await fixture.SignUp();
            // These values are set only so the test can show that logout clears them.
            Storage.PinCodeEnable = true;
            Storage.PinCodeAuthData = "stored";
            var logout = OpenFromMenu<LogoutPage>("Logout");
            logout.YesCommand.Execute(null);

            Phone.WaitForPage<WelcomePage>();
            Assert.Equal("", Settings.Login);
            Assert.Equal("", Settings.TransferKey);
            Assert.False(Settings.IsRegisteredUser);
            Assert.False(Storage.PinCodeEnable);
            Assert.Equal("", Storage.PinCodeAuthData);
        }

        [Fact]
        public async Task ConnectToMultipleDevicesSendsTheLinks()
        {
            var email = await fixture.SignUp();
            var settings = OpenFromMenu<SettingsPage>("Settings");
            // The settings page row is found and clicked by its visible text.
            AppFixture.Click(settings, "Connect to multiple devices");
            var connect = Phone.WaitForPage<ConnectToMultipleDevicesPage>();
            connect.YesCommand.Execute(null);

            fixture.Dialogs.WaitForToast(AppResources.email_successfully_sent);
            Phone.WaitForPage<SettingsPage>();
            lock (fixture.State)
                Assert.Contains("pp%" + email, fixture.State.ExtensionLinkRequests);
        }

        [Fact]
        public async Task ChangePasswordReEncryptsTheItemsUnderTheNewPassword()
        {
            var email = await fixture.SignUp("Old-pass-1");
            // The item is stored before the change, so it exists only under the old password until
            // it is re-encrypted.
            await AddPassword("Example Mail");
            var change = OpenChangePassword();
            change.Password = "Old-pass-1";
            change.SecurePasswordViewModel.Password = "New-pass-2";
            change.ConfirmNewPassword = "New-pass-2";
            change.CheckNewPasswordCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.password_successfully_changed);
            Phone.WaitForPage<SettingsPage>();

            // Logging in afresh with the new password and seeing the item's title shows that the
            // item can be decrypted under the new key; data_update replaces the account key when
            // new_key is sent.
            var login = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
            login.Email = email;
            login.Password = "New-pass-2";
            login.LoginCommand.Execute(null);
            var passwords = Phone.WaitForPage<PasswordsPage>();
            AppFixture.WaitUntil(() => Phone.VisibleTexts(passwords).Any(t => t.Contains("Example Mail")), "the password in the list");
        }

        [Fact]
        public async Task ChangePasswordWithAWrongCurrentPasswordOrADifferentConfirmationShowsItsToast()
        {
            var email = await fixture.SignUp("Old-pass-1");
            string key;
            // The server's key is recorded so the test can show at the end that neither failed
            // attempt changed it.
            lock (fixture.State)
                key = fixture.State.Accounts["pp%" + email].Key;
            var change = OpenChangePassword();
            change.Password = "Wrong-pass-1";
            change.SecurePasswordViewModel.Password = "New-pass-2";
            change.ConfirmNewPassword = "New-pass-2";
            change.CheckNewPasswordCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.wrong_current_password);

            change.Password = "Old-pass-1";
            // The current password is now correct, but the confirmation differs from the new
            // password.
            change.ConfirmNewPassword = "New-pass-3";
            change.CheckNewPasswordCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.passwords_dont_match);
            Assert.Same(change, Phone.TopPage);
            lock (fixture.State)
                Assert.Equal(key, fixture.State.Accounts["pp%" + email].Key);
        }

        /// <summary>
        /// A GUID in "N" format gives every call an unused address, so sign-ups by different tests
        /// never collide on the shared server.
        /// </summary>
        private static string NewEmail() => $"user{Guid.NewGuid():N}@example.com";

        /// <summary>
        /// Starts the app again on the welcome page and opens the page that the given button leads to.
        /// </summary>
        private async Task<T> OpenFromWelcome<T>(Func<WelcomePage, Command> button) where T : Page
        {
            Storage.PinCodeEnable = false;
            await fixture.Restart();
            var welcome = Phone.WaitForPage<WelcomePage>();
            // The delegate picks which welcome-page command to run, for example
            // CreateAccountCommand or LoginCommand.
            button(welcome).Execute(null);
            return Phone.WaitForPage<T>();
        }

        private T OpenFromMenu<T>(string title) where T : Page
        {
            fixture.ChooseInMenu(title);
            return Phone.WaitForPage<T>();
        }

        private ChangePasswordPage OpenChangePassword()
        {
            AppFixture.Click(OpenFromMenu<SettingsPage>("Settings"), "Change master password");
            return Phone.WaitForPage<ChangePasswordPage>();
        }

        /// <summary>
        /// Adds a password as the passwords page does and pulls the list to refresh, which loads it.
        /// </summary>
        private async Task AddPassword(string title)
        {
            // The entry is created through DataService rather than through the page's editor, with
            // a fresh GUID so that no earlier item is replaced.
            await fixture.Service<DataService>().CreatePassword(new PasswordEntry { Guid = Guid.NewGuid(), Title = title, Username = "me", Password = "p4ss", Url = "https://mail.example.com/" });
            var passwords = Phone.WaitForPage<PasswordsPage>();
            // The new entry appears only after the list reloads, which the refresh command
            // triggers.
            passwords.PasswordsTileViewControl.RefreshCommand.Execute(null);
            AppFixture.WaitUntil(() => Phone.VisibleTexts(passwords).Any(t => t.Contains(title)), "the new password in the list");
        }

        /// <summary>
        /// Logs in to the account the server has two-factor for (registered once a run) and waits
        /// for the two-factor page to show the code's input.
        /// </summary>
        private async Task<TwoFactorAuthPage> LogInToTwoFactorAccount()
        {
            // The two-factor account is registered once per run. Later calls only clear its
            // trusted devices, so every login again stops at the code page.
            bool registered;
            lock (fixture.State)
            {
                registered = fixture.State.Accounts.ContainsKey(TwoFactorUser);
                if (registered)
                    fixture.State.Accounts[TwoFactorUser].TrustedDevices.Clear();
            }
            if (!registered)
                await fixture.Service<AccountService>().Register(AppFixture.TwoFactorEmail, TwoFactorPassword);

            var login = await OpenFromWelcome<LoginPage>(welcome => welcome.LoginCommand);
            login.Email = AppFixture.TwoFactorEmail;
            login.Password = TwoFactorPassword;
            login.LoginCommand.Execute(null);
            var page = Phone.WaitForPage<TwoFactorAuthPage>();
            // The header switches to the e-mail message once tf/tf_send has answered with TF_TYPE
            // "email", which means a code is stored on the server.
            AppFixture.WaitUntil(() => page.HeaderMessage == AppResources.TwoFAEmail, "the two-factor code's input");
            return page;
        }

        private string TwoFactorCode()
        {
            // The dictionary indexer throws KeyNotFoundException if no unused code is stored for
            // this user.
            lock (fixture.State)
                return fixture.State.TwoFactorCodes[TwoFactorUser];
        }
    }
}
