/*
 * Asks whether to connect more devices; Yes sends the user id and stored transfer key to the API,
 * shows a success toast and pops the page, while No just pops. A failed request hides the loading
 * dialog, reports the exception to analytics and shows its message as an error toast, leaving the
 * page open.
 */
using Acr.UserDialogs;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Splat;

namespace WelsaZa.Views
{
    public partial class ConnectToMultipleDevicesPage : ContentPage
    {
        private Command yesCommand;
        private Command noCommand;

        public Command YesCommand
        {
            get { return yesCommand; }
            set
            {
                if (Equals(yesCommand, value))
                {
                    return;
                }
                yesCommand = value;
                OnPropertyChanged(nameof(YesCommand));
            }
        }

        public Command NoCommand
        {
            get { return noCommand; }
            set
            {
                if (Equals(noCommand, value))
                {
                    return;
                }
                noCommand = value;
                OnPropertyChanged(nameof(NoCommand));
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

        /// <summary>
        /// The ApiService instance is resolved through Splat's Locator when the page is
        /// constructed, so it must be registered before then.
        /// </summary>
        private ApiService apiService = Locator.Current.GetService<ApiService>();
        private StorageService StorageService = new StorageService();
        private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        public ConnectToMultipleDevicesPage()
        {
            InitializeComponent();

            YesCommand = new Command(async () => await ExecuteYesCommand());
            NoCommand = new Command(async () => await ExecuteNoCommand());
            // The binding context is set after the commands exist, so the bindings pick up the
            // non-null commands when they first resolve.
            BindingContext = this;
        }

        public async Task ExecuteYesCommand()
        {
            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                // The payload carries the user id as a string and the stored transfer key, and the
                // success toast reports that an email was sent.
                await ApiService.SendExtensionLinks(new MultiplePasswordsSent
                {
                    User = SettingsService.User.ToString(),
                    Key = SettingsService.TransferKey
                });

                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast(AppResources.email_successfully_sent);
                await Navigation.PopAsync();
            }
            catch (Exception exception)
            {
                DialogsService.HideLoadingDialog();
                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
            }
        }

        public async Task ExecuteNoCommand()
        {
            await Navigation.PopAsync();
        }
    }
}
