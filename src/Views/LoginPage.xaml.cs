/*
 * Lets the user sign in with an email and password, with the page itself as the binding context
 * for its commands and fields. The constructor creates the commands, sets the platform logo and
 * fills in the email from storage when remembering is on. A login first rejects blank fields, then
 * calls the account service under a loading dialog. On success it stores the email, broadcasts the
 * login and the Passwords menu selection, returns to the navigation root and sets default
 * settings. A two-factor exception opens the two-factor page with the same credentials; other
 * failures are reported and shown as error toasts.
 */
using WelsaZa.Controls;
using WelsaZa.Exceptions;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Splat;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class LoginPage : ContentPage
    {
        public Command LoginCommand
        {
            get => loginCommand;

            set
            {
                if (object.Equals(loginCommand, value))
                {
                    return;
                }

                loginCommand = value;

                OnPropertyChanged();
            }
        }

        public Command CreateAccountCommand
        {
            get => createAccountCommand;

            set
            {
                if (object.Equals(createAccountCommand, value))
                {
                    return;
                }

                createAccountCommand = value;

                OnPropertyChanged();
            }
        }

        public Command ChangePasswordVisibleCommand
        {
            get => changePasswordVisibleCommand;

            set
            {
                if (object.Equals(changePasswordVisibleCommand, value))
                {
                    return;
                }

                changePasswordVisibleCommand = value;

                OnPropertyChanged();
            }
        }

        public string LogoSource
        {
            get => logoSource;

            set
            {
                if (string.Equals(logoSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                logoSource = value;

                OnPropertyChanged();
            }
        }

        public string Email
        {
            get => email;

            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;

                OnPropertyChanged();
            }
        }

        public string Password
        {
            get => password;

            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                {
                    return;
                }

                password = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The services and the shared passwords view model are taken from the Splat locator during
        /// construction, before the constructor body runs.
        /// </summary>
        private AccountService AccountService { get; set; } = Locator.Current.GetService<AccountService>();

        private PasswordsViewModel PasswordsViewModel { get; set; } = Locator.Current.GetService<PasswordsViewModel>();

        private SettingsService SettingsService { get; set; } = Locator.Current.GetService<SettingsService>();

        private DialogsService DialogsService { get; set; } = Locator.Current.GetService<DialogsService>();

        private DataService DataService { get; set; } = Locator.Current.GetService<DataService>();

        private SharingService SharingService { get; set; } = Locator.Current.GetService<SharingService>();

        private StorageService StorageService { get; set; } = Locator.Current.GetService<StorageService>();

        private Command loginCommand;
        private Command createAccountCommand;
        private Command changePasswordVisibleCommand;

        /// <summary>
        /// Starting these at empty rather than null lets the Trim calls in ExecuteLoginCommand run
        /// on fields the user never touched.
        /// </summary>
        private string logoSource = string.Empty;
        private string email = string.Empty;
        private string password = string.Empty;

        public LoginPage()
        {
            BindingContext = this;

            InitializeComponent();

            LoginCommand = new Command(async () =>
            {
                await ExecuteLoginCommand().ConfigureAwait(true);
            });

            CreateAccountCommand = new Command(async () =>
            {
                await ExecuteCreateAccountCommand().ConfigureAwait(true);
            });

            ChangePasswordVisibleCommand = new Command(() =>
            {
                ExecuteChangePasswordVisibleCommand();
            });

            LogoSource = PlatformConstants.LogoSource;

            // Only a remembered address is filled in; the password always starts empty.
            if (StorageService.EmailRemember)
            {
                Email = StorageService.UserEmail;
            }
        }

        /// <summary>
        /// Flips masking directly on the password entry rather than through a bound property.
        /// </summary>
        public void ExecuteChangePasswordVisibleCommand()
        {
            PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        }

        public async Task ExecuteCreateAccountCommand()
        {
            await Navigation.PushModalAsync(new RegisterPage()).ConfigureAwait(true);
        }

        public async Task ExecuteLoginCommand()
        {
            // Trim is used only for this check. A whitespace-only email such as "  " is rejected,
            // but a non-blank email is passed to Login untrimmed.
            if (string.IsNullOrEmpty(Email.Trim()))
            {
                DialogsService.ShowErrorToast(AppResources.invalid_email);

                return;
            }

            if (string.IsNullOrEmpty(Password.Trim()))
            {
                DialogsService.ShowErrorToast(AppResources.incorrect_password);

                return;
            }

            try
            {
                // The dialog is shown inside try so the finally block hides it on every outcome,
                // including the two-factor branch.
                DialogsService.ShowLoadingDialog(AppResources.please_wait);

                await AccountService.Login(Email, Password).ConfigureAwait(true);

                // The email is stored only after Login returns without throwing.
                StorageService.UserEmail = Email;

                // Both messages are sent through Application.Current. The first carries
                // SettingsService.Login; the second carries a Passwords menu item targeting
                // PasswordsPage.
                MessagingCenter.Send(Application.Current, "UpdateMasterPageLogin", SettingsService.Login);
                MessagingCenter.Send(Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Passwords", TargetType = typeof(PasswordsPage) });

                await Application.Current.MainPage.Navigation.PopToRootAsync(true).ConfigureAwait(true);

                // These settings are written after navigation completes, so they stay unset if
                // PopToRootAsync throws.
                SettingsService.PasswordSortMode = "Alphabetically";
                SettingsService.IsRegisteredUser = true;
            }
            catch (TwoFactorAuthException)
            {
                // A two-factor challenge opens the two-factor page modally with the same email and
                // password; no error toast is shown in this case.
                await Navigation.PushModalAsync(new TwoFactorAuthPage(Email, Password)).ConfigureAwait(true);
            }
            catch (ServerException serverException)
            {
                // Server errors are caught ahead of the general handler and use the exception's
                // own toast instead of its raw message.
                serverException.ReportToAnalytics();

                serverException.ShowErrorToast();
            }
            catch (Exception exception)
            {
                exception.ReportToAnalytics();

                DialogsService.ShowErrorToast(exception.Message);
            }
            finally
            {
                DialogsService.HideLoadingDialog();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When a PinCodePage is on the modal stack, the back press is consumed without calling
            // the base handler.
            foreach (Page page in Navigation.ModalStack)
            {
                if (page.GetType() == typeof(PinCodePage))
                {
                    return true;
                };
            }

            // Otherwise the base handler runs, but its result is ignored and true is still
            // returned, so the press is reported as handled either way.
            base.OnBackButtonPressed();

            return true;
        }
    }
}
