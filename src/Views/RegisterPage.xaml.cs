/*
 * The page acts as its own binding context. The constructor builds three commands and points
 * bindings at the properties declared here. Each setter ignores an equal value and raises
 * PropertyChanged only on a real change. Creating an account checks the trimmed email and the
 * password held by SecurePasswordViewModel, and shows an error toast on the first failed check.
 * When both checks pass, it opens PasswordConfirmPage modally. The other commands open LoginPage
 * or toggle password masking.
 */
using System;
using System.Threading.Tasks;
using WelsaZa.Services;
using WelsaZa.Utils;
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Splat;
using WelsaZa.Localization;

namespace WelsaZa.Views
{
    public partial class RegisterPage : ContentPage
    {
        private Xamarin.Forms.Command createAccountCommand;

        public Command CreateAccountCommand
        {
            get { return createAccountCommand; }
            set
            {
                if (object.Equals(createAccountCommand, value))
                {
                    return;
                }

                createAccountCommand = value;
                this.OnPropertyChanged("CreateAccountCommand");
            }
        }

        private Xamarin.Forms.Command loginCommand;

        public Command LoginCommand
        {
            get { return loginCommand; }
            set
            {
                if (object.Equals(loginCommand, value))
                {
                    return;
                }

                loginCommand = value;
                this.OnPropertyChanged("LoginCommand");
            }
        }

        private Xamarin.Forms.Command changePasswordVisibleCommand;

        public Command ChangePasswordVisibleCommand
        {
            get { return changePasswordVisibleCommand; }
            set
            {
                if (object.Equals(changePasswordVisibleCommand, value))
                {
                    return;
                }

                changePasswordVisibleCommand = value;
                this.OnPropertyChanged("ChangePasswordVisibleCommand");
            }
        }

        private string logoSource = String.Empty;

        public string LogoSource
        {
            get { return logoSource; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // new value and raises a notification.
                if (String.Equals(logoSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                logoSource = value;
                this.OnPropertyChanged("LogoSource");
            }
        }

        private string email = String.Empty;

        public string Email
        {
            get { return email; }
            set
            {
                if (String.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;
                this.OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Resolved from the Splat locator once, when the page instance is created.
        /// </summary>
        private DialogsService DialogsService { get; } =
            Locator.Current.GetService<DialogsService>();

        public SecurePasswordViewModel SecurePasswordViewModel { get; } = new SecurePasswordViewModel();

        public RegisterPage()
        {
            // This must run first, because it creates PasswordEntry and the other XAML elements
            // that later code uses.
            this.InitializeComponent();

            this.CreateAccountCommand =
                new Command(
                    execute: async () => await this.ExecuteCreateAccountCommand().ConfigureAwait(true));
            this.LoginCommand = new Command(
                execute: async () => await this.ExecuteLoginCommand().ConfigureAwait(true));
            this.ChangePasswordVisibleCommand =
                new Command(execute: () => this.ExecuteChangePasswordVisibleCommand());

            // Setting the context after the commands exist lets the bindings read all three at
            // once. LogoSource is set afterwards, so its setter notifies the already-attached
            // bindings.
            this.BindingContext = this;

            this.LogoSource = PlatformConstants.LogoSource;
        }

        public void ExecuteChangePasswordVisibleCommand()
        {
            // Each call flips the masking, so two calls restore the original state.
            this.PasswordEntry.IsPassword = !this.PasswordEntry.IsPassword;
        }

        public async Task ExecuteLoginCommand()
        {
            await this.Navigation.PushModalAsync(new LoginPage()).ConfigureAwait(true);
        }

        public async Task ExecuteCreateAccountCommand()
        {
            // The checks use the trimmed email. An input such as "   " trims to empty and is
            // rejected before the format validator runs.
            if (String.IsNullOrEmpty(this.Email.Trim()) ||
                !EmailValidator.IsValidEmail(this.Email.Trim()))
            {
                this.DialogsService.ShowErrorToast(AppResources.invalid_email);
                return;
            }

            // A password made only of whitespace is rejected. One that passes is also sent on
            // trimmed, so its leading and trailing spaces are dropped.
            if (String.IsNullOrEmpty(SecurePasswordViewModel.Password.Trim()))
            {
                this.DialogsService.ShowErrorToast(AppResources.incorrect_password);
                return;
            }
            await this.Navigation.PushModalAsync(new PasswordConfirmPage(this.Email.Trim(),
                SecurePasswordViewModel.Password
                .Trim())).ConfigureAwait(true);
        }
    }
}
