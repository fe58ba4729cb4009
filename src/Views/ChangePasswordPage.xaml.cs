/*
 * Lets the user change their password: the page is its own binding context and collects the
 * current password, the new one held by SecurePasswordViewModel, and a confirmation. On checking,
 * it fetches a salt from the API, derives the old and new transfer keys and a new crypto key, and
 * verifies the current password by comparing the derived old transfer key with the one stored in
 * settings. When both checks pass, stored data is re-encrypted with the new keys, the keys are
 * saved to settings, data is reloaded and the page is popped. Each failure is reported to
 * analytics and its message is shown as an error toast, so the exception messages are what the
 * user reads.
 */
using Acr.UserDialogs;
using WelsaZa.Constants;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System;
using Xamarin.Forms;

using Splat;

namespace WelsaZa.Views
{
    public partial class ChangePasswordPage : ContentPage
    {
        private Command changePasswordVisibleCommand;
        private Command changeNewPasswordVisibleCommand;
        private Command changeConfirmNewPasswordVisibleCommand;
        private Command cancelCommand;
        private Command checkNewPasswordCommand;

        public Command ChangePasswordVisibleCommand
        {
            get { return changePasswordVisibleCommand; }
            set
            {
                if (Equals(changePasswordVisibleCommand, value))
                {
                    return;
                }
                changePasswordVisibleCommand = value;
                OnPropertyChanged(nameof(ChangePasswordVisibleCommand));
            }
        }

        public Command ChangeNewPasswordVisibleCommand
        {
            get { return changeNewPasswordVisibleCommand; }
            set
            {
                if (Equals(changeNewPasswordVisibleCommand, value))
                {
                    return;
                }
                changeNewPasswordVisibleCommand = value;
                OnPropertyChanged(nameof(ChangeNewPasswordVisibleCommand));
            }
        }

        public Command ChangeConfirmNewPasswordVisibleCommand
        {
            get { return changeConfirmNewPasswordVisibleCommand; }
            set
            {
                if (Equals(changeConfirmNewPasswordVisibleCommand, value))
                {
                    return;
                }
                changeConfirmNewPasswordVisibleCommand = value;
                OnPropertyChanged(nameof(ChangeConfirmNewPasswordVisibleCommand));
            }
        }

        public Command CancelCommand
        {
            get { return cancelCommand; }
            set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }
                cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public Command CheckNewPasswordCommand
        {
            get { return checkNewPasswordCommand; }
            set
            {
                if (Equals(checkNewPasswordCommand, value))
                {
                    return;
                }
                checkNewPasswordCommand = value;
                OnPropertyChanged(nameof(CheckNewPasswordCommand));
            }
        }

        private ApiService ApiService
        {
            get { return apiService; }
            set
            {
                if (Equals(apiService, value))
                {
                    return;
                }
                apiService = value;
                OnPropertyChanged(nameof(ApiService));
            }
        }

        private CryptoService CryptoService
        {
            get { return cryptoService; }
            set
            {
                if (Equals(cryptoService, value))
                {
                    return;
                }
                cryptoService = value;
                OnPropertyChanged(nameof(CryptoService));
            }
        }

        private DataService DataService
        {
            get { return dataService; }
            set
            {
                if (Equals(dataService, value))
                {
                    return;
                }
                dataService = value;
                OnPropertyChanged(nameof(DataService));
            }
        }

        private StorageService StorageService = new StorageService();

        /// <summary>
        /// Services are resolved from Splat's Locator when the page is constructed, through field
        /// initializers, so they must be registered before the page is created.
        /// </summary>
        private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
        private ApiService apiService = Locator.Current.GetService<ApiService>();
        private CryptoService cryptoService = Locator.Current.GetService<CryptoService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private DataService dataService = Locator.Current.GetService<DataService>();

        public SecurePasswordViewModel SecurePasswordViewModel { get; } = new SecurePasswordViewModel();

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
                OnPropertyChanged(nameof(Password));
            }
        }

        public string ConfirmNewPassword
        {
            get => confirmNewPassword;
            set
            {
                if (string.Equals(confirmNewPassword, value, StringComparison.Ordinal))
                {
                    return;
                }
                confirmNewPassword = value;
                OnPropertyChanged(nameof(ConfirmNewPassword));
            }
        }

        private string password = string.Empty;
        private string confirmNewPassword = string.Empty;

        public ChangePasswordPage()
        {
            // Setting the binding context before InitializeComponent means the XAML bindings
            // resolve against this page from the start.
            BindingContext = this;
            InitializeComponent();
            ChangePasswordVisibleCommand = new Command(() => ExecuteChangePasswordVisibleCommand());
            ChangeNewPasswordVisibleCommand = new Command(() => ExecuteChangeNewPasswordVisibleCommand());
            ChangeConfirmNewPasswordVisibleCommand = new Command(() => ExecuteChangeConfirmNewPasswordVisibleCommand());
            CancelCommand = new Command(async () => await ExecuteCancelCommand());
            CheckNewPasswordCommand = new Command(async () => await ExecuteCheckNewPasswordCommand());
        }

        public async Task ExecuteCancelCommand()
        {
            await Navigation.PopAsync();
        }

        public async Task ExecuteCheckNewPasswordCommand()
        {
            try
            {
                // The user string is PlatformConstants.Prefix, a '%' and the stored login, and the
                // returned salt is used for both transfer keys.
                var saltReceived = await ApiService.GetSalt(new SaltSent { User = $"{PlatformConstants.Prefix}%{SettingsService.Login}" });
                // Deriving the old key with the same server salt makes it comparable with
                // SettingsService.TransferKey, which proves the typed current password without
                // sending it.
                var oldTransferKey = CryptoService.CreateKeyMaterial(Password, saltReceived.Salt, 200);
                var newTransferKey = CryptoService.CreateKeyMaterial(SecurePasswordViewModel.Password, saltReceived.Salt);
                // Unlike the transfer keys, the new crypto key uses a fixed salt literal instead
                // of the server salt.
                var newCryptoKey = CryptoService.CreateKeyMaterial(SecurePasswordViewModel.Password, "a7c1fc1727f39e8c43062effff213dbd", 1);

                // The checks run only after the salt request and all three derivations; a failure
                // throws a localized message that the catch below shows as a toast.
                if (oldTransferKey != SettingsService.TransferKey)
                    throw new Exception(AppResources.wrong_current_password);
                if (SecurePasswordViewModel.Password != ConfirmNewPassword)
                    throw new Exception(AppResources.passwords_dont_match);

                // SaveNewPassword catches its own errors, so failures while saving never reach the
                // catch of this method.
                await SaveNewPassword(newCryptoKey, newTransferKey);
            }
            catch (Exception exception)
            {
                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
            }
        }

        private async Task SaveNewPassword(string cryptoKey, string transferKey)
        {
            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                // Re-encryption comes before the settings update, so if it throws, the settings
                // still hold the old keys.
                await DataService.ReencryptDataItems(cryptoKey, transferKey);

                SettingsService.TransferKey = transferKey;
                SettingsService.CryptoKey = cryptoKey;

                // Data is reloaded only after the new keys are stored in settings.
                await DataService.GetData();

                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast(AppResources.password_successfully_changed);
                await Navigation.PopAsync();
            }
            catch (Exception exception)
            {
                // The loading dialog is hidden in the failure path as well, so an error never
                // leaves it on screen.
                DialogsService.HideLoadingDialog();
                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
            }
        }

        /// <summary>
        /// Each toggle flips its own entry between masked and plain text.
        /// </summary>
        public void ExecuteChangePasswordVisibleCommand()
            => PasswordEntry.IsPassword = !PasswordEntry.IsPassword;

        public void ExecuteChangeNewPasswordVisibleCommand()
            => NewPasswordEntry.IsPassword = !NewPasswordEntry.IsPassword;

        public void ExecuteChangeConfirmNewPasswordVisibleCommand()
            => ConfirmNewPasswordEntry.IsPassword = !ConfirmNewPasswordEntry.IsPassword;
    }
}
