/*
 * Exposes a yes command that clears all settings, marks the user as unregistered, and blanks the
 * stored session id and PIN data. It then presents the welcome page modally. The page itself is
 * the binding context for that command.
 */
using WelsaZa.Services;
using Splat;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class LogoutPage : ContentPage
    {
        public Command YesCommand
        {
            get { return yesCommand; }

            set
            {
                if (object.Equals(yesCommand, value))
                {
                    return;
                }

                yesCommand = value;

                OnPropertyChanged();
            }
        }

        private Command yesCommand;

        private SettingsService SettingsService { get; set; } = Locator.Current.GetService<SettingsService>();

        private StorageService StorageService { get; set; } = Locator.Current.GetService<StorageService>();

        public LogoutPage()
        {
            // The command is created before the binding context is set and the XAML loads, so
            // bindings see it from the start.
            YesCommand = new Command(async () => { await ExecuteYesCommand(); } );

            BindingContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// All local state is cleared before navigating. The welcome page therefore appears with
        /// PIN login off and an empty session id.
        /// </summary>
        private async Task ExecuteYesCommand()
        {
            SettingsService.ClearAllSettings();

            SettingsService.IsRegisteredUser = false;

            StorageService.SessionId = "";
            StorageService.PinCodeEnable = false;
            StorageService.PinCodeAuthData = string.Empty;

            await Navigation.PushModalAsync(new WelcomePage()).ConfigureAwait(true);
        }
    }
}
