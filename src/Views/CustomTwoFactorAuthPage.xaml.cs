/*
 * Second login step: the page is built with the email and password already entered, asks
 * AccountService which second-factor method applies, and shows the matching header and button
 * panel. The page is its own binding context, and its properties raise change notifications only
 * when the value actually changes. Confirming sends the typed code, with the device id when the
 * user marks the device as trusted. On success it tells the menu about the login, selects the
 * passwords entry and returns to the navigation root. Cancelling can instead switch the flow to an
 * email code or close the modal page.
 */
using System;
using System.Threading.Tasks;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Platform;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Splat;

namespace WelsaZa.Views
{
    public partial class TwoFactorAuthPage
    {
        /// <summary>
        /// Set from the service reply; RefreshPageByAuthType chooses the header and panel from it.
        /// </summary>
        public TwoFactorAuthType TwoFactorAuthType;

        private string _headerMessage = string.Empty;

        public string HeaderMessage
        {
            get => _headerMessage;
            set
            {
                // Ordinal comparison, so only an exact character change raises PropertyChanged.
                if (string.Equals(_headerMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _headerMessage = value;

                OnPropertyChanged(nameof(HeaderMessage));
            }
        }

        private string _confirmCode = string.Empty;

        /// <summary>
        /// Bound to the code entry; RefreshPageByAuthType clears it whenever the method is applied.
        /// </summary>
        public string ConfirmCode
        {
            get => _confirmCode;
            set
            {
                if (string.Equals(_confirmCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _confirmCode = value;

                OnPropertyChanged(nameof(ConfirmCode));
            }
        }

        private bool _isTrustedDevice;

        /// <summary>
        /// When true, ExecuteConfirmCommand sends the device id and the trust flag.
        /// </summary>
        public bool IsTrustedDevice
        {
            get => _isTrustedDevice;
            set
            {
                if (_isTrustedDevice == value)
                {
                    return;
                }

                _isTrustedDevice = value;

                OnPropertyChanged(nameof(IsTrustedDevice));
            }
        }

        public Command CancelCommand { get; }
        public Command LoginCommand { get; }
        public Command ConfirmCommand { get; }

        private string _email = string.Empty;

        /// <summary>
        /// Private, kept only to pass the login back to AccountService.
        /// </summary>
        private string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                {
                    return;
                }

                _email = value;

                OnPropertyChanged(nameof(Email));
            }
        }

        private string _password = string.Empty;

        private string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;

                OnPropertyChanged(nameof(Password));
            }
        }

        private AccountService AccountService { get; } =
            Splat.Locator.Current.GetService<AccountService>();

        private DialogsService DialogsService { get; } =
            Splat.Locator.Current.GetService<DialogsService>();

        private SettingsService SettingsService { get; } =
            Splat.Locator.Current.GetService<SettingsService>();

        public TwoFactorAuthPage(string email, string password)
        {
            Email = email;
            Password = password;

            // Each command runs its async method; ConfigureAwait(true) keeps continuations on the
            // UI context.
            CancelCommand = new Command(async () => await ExecuteCancelCommand().ConfigureAwait(true));
            LoginCommand = new Command(async () => await ExecuteLoginCommand().ConfigureAwait(true));
            ConfirmCommand = new Command(async () => await ExecuteConfirmCommand().ConfigureAwait(true));

            InitializeComponent();
            BindingContext = this;
            // Not awaited: the request starts as the constructor returns, and the page updates
            // when the reply arrives.
            GetTwoFactorAuthCode();
        }

        public async Task GetTwoFactorAuthCode()
        {
            try
            {
                // The loading dialog is hidden on both the success path and the failure path.
                DialogsService.ShowLoadingDialog(AppResources.please_wait);

                TwoFactorAuthType currentTwoFactorAuthType = await AccountService.GetTwoFactorAuthCode(Email, Password, false).ConfigureAwait(true);

                DialogsService.HideLoadingDialog();

                // An Undefined reply is handled like any failure: a toast is shown and the page is
                // left unchanged.
                if (currentTwoFactorAuthType == TwoFactorAuthType.Undefined)
                {
                    throw new Exception("Undefined 2FA Type");
                }

                TwoFactorAuthType = currentTwoFactorAuthType;
            }
            catch (Exception exception)
            {
                DialogsService.HideLoadingDialog();

                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
                return;
            }

            // Reached only after a defined method was stored.
            RefreshPageByAuthType();
        }

        public async Task ExecuteCancelCommand()
        {
            // Yes asks again with the third argument set to true and switches to the email flow;
            // No closes the modal page.
            if (await DisplayAlert(string.Empty, AppResources.question_1, AppResources.yes, AppResources.no))
            {
                try
                {
                    DialogsService.ShowLoadingDialog(AppResources.please_wait);
                    TwoFactorAuthType currentTwoFactorAuthType = await AccountService.GetTwoFactorAuthCode(Email, Password, true);

                    DialogsService.HideLoadingDialog();

                    if (currentTwoFactorAuthType == TwoFactorAuthType.Undefined)
                    {
                        throw new Exception(AppResources.TwoFAUndefined);
                    }

                    // Any defined reply leads to the email flow, whatever type the service
                    // returned.
                    TwoFactorAuthType = TwoFactorAuthType.Email;
                }
                catch (Exception exception)
                {
                    DialogsService.HideLoadingDialog();

                    exception.ReportToAnalytics();
                    DialogsService.ShowErrorToast(exception.Message);
                    return;
                }

                RefreshPageByAuthType();

                return;
            }

            // Reached only when the question is answered No.
            await Navigation.PopModalAsync();
        }

        public async Task ExecuteLoginCommand()
        {
            // A null or empty code shows an alert and sends nothing; any other code continues
            // exactly as ConfirmCommand does.
            if (string.IsNullOrEmpty(ConfirmCode))
            {
                await DisplayAlert(string.Empty, AppResources.empty_confirmation_code, "Ok");
                return;
            }

            await ExecuteConfirmCommand();
        }

        public async Task ExecuteConfirmCommand()
        {
            // Stays empty when no platform service is registered.
            string deviceId = string.Empty;
            IPlatform platform = DependencyService.Get<IPlatform>();
            if (platform != null)
            {
                deviceId = platform.GetDeviceId();
            }

            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                // Without trust, an empty device id is sent, whatever the platform returned.
                await AccountService.CheckTwoFactorAuthCode(Email, Password, ConfirmCode, IsTrustedDevice ? deviceId : string.Empty, IsTrustedDevice).ConfigureAwait(true);
                DialogsService.HideLoadingDialog();

                // Two messages go to the application: one carries the login from SettingsService,
                // the other selects the Passwords menu item for PasswordsPage.
                MessagingCenter.Send(Application.Current, "UpdateMasterPageLogin", SettingsService.Login);
                MessagingCenter.Send(Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Passwords", TargetType = typeof(PasswordsPage) });

                 await Application.Current.MainPage.Navigation.PopToRootAsync(true).ConfigureAwait(true);

                // These settings are written only after a successful check and the return to root;
                // on failure neither one changes.
                SettingsService.PasswordSortMode = "Alphabetically";
                SettingsService.IsRegisteredUser = true;
            }
            catch (Exception exception)
            {
                // Hidden here too, because the exception may come after the dialog was shown.
                DialogsService.HideLoadingDialog();

                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
            }
        }

        private void RefreshPageByAuthType()
        {
            // Both panels are hidden and the code is cleared first, so only the case below decides
            // what is shown.
            CancelLoginButtonsPanel.IsVisible = false;
            ConfirmButtonsPanel.IsVisible = false;
            ConfirmCode = string.Empty;

            switch (TwoFactorAuthType)
            {
                // Undefined leaves both panels hidden, so no action button is offered.
                case TwoFactorAuthType.Undefined:
                    HeaderMessage = AppResources.TwoFAUndefined;
                    break;
                // Email uses the confirm panel; SMS, call and GA use the cancel and login panel.
                case TwoFactorAuthType.Email:
                    HeaderMessage = AppResources.TwoFAEmail;
                    ConfirmButtonsPanel.IsVisible = true;
                    break;
                case TwoFactorAuthType.SMS:
                    HeaderMessage = AppResources.TwoFASms;
                    CancelLoginButtonsPanel.IsVisible = true;
                    break;
                case TwoFactorAuthType.AutoCall:
                    HeaderMessage = AppResources.TwoFACall;
                    CancelLoginButtonsPanel.IsVisible = true;
                    break;
                case TwoFactorAuthType.GA:
                    HeaderMessage = AppResources.TwoFAGA;
                    CancelLoginButtonsPanel.IsVisible = true;
                    break;
                default:
                    // Values outside the listed cases set the page title instead, leaving the
                    // header unchanged and both panels hidden.
                    Title = AppResources.TwoFAUndefined;
                    break;
            }
        }
    }
}
