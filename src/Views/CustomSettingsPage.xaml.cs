/*
 * Code-behind for the settings screen: each switch or picker handler copies the bound view-model
 * value into StorageService, so the handler reads the view model after the binding has updated it.
 * Buttons either push further pages onto the main navigation stack or open the help, support and
 * feedback addresses with the launcher. The PIN code switch handler is attached and detached from
 * outside, and the view model receives the page itself, so it can reach the switch and these
 * methods.
 */
using System;
using WelsaZa.Constants;
using WelsaZa.Controls;
using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms;
using WelsaZa.Platform;
using Xamarin.Essentials;
using System.Globalization;
using Splat;

namespace WelsaZa.Views
{
    public partial class SettingsPage
    {
        private SettingsViewModel _viewModel;

        private StorageService StorageService { get; }
        public SettingsPage()
        {
            // Resolved from the Splat locator before the view is built, so the handlers have it
            // when they run.
            StorageService = Splat.Locator.Current.GetService<StorageService>();
            InitializeComponent();
            // The view model is given this page, and the same instance serves as the binding
            // context.
            BindingContext = ViewModel = new SettingsViewModel(this);
        }

        protected override void OnAppearing()
        {
            ViewModel.UpdateSettingsPage();
        }

        private void OpenIntervalsPicker(object sender, EventArgs args)
        {
            if (IntervalsPicker.IsFocused)
            {
                IntervalsPicker.Unfocus();
            }
            IntervalsPicker.Focus();
        }

        private async void OnChangePasswordClick(object sender, EventArgs args)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ChangePasswordPage()).ConfigureAwait(true);
        }

        private async void OnConnectToMultipleDevicesClick(object sender, EventArgs args)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ConnectToMultipleDevicesPage()).ConfigureAwait(true);
        }

        private void OnHelpClick(object sender, EventArgs args)
        {
            // Two-letter code of the current culture, for example "fr", appended to the help base
            // address.
            string languageCode = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            Launcher.OpenAsync(new Uri(PlatformConstants.Help + languageCode));
        }

        private void OnAboutClick(object sender, EventArgs args)
        {
            Launcher.OpenAsync(new Uri(PlatformConstants.Support));
        }

        private void OnSendFeedbackClick(object sender, EventArgs args)
        {
            Launcher.OpenAsync(new Uri(PlatformConstants.Feedback));
        }

        private void OnScreenshotsEnableSwitchToggled(object sender, ToggledEventArgs e)
        {
            var platform = DependencyService.Get<IPlatform>();
            // When no platform service is registered, the setting is neither stored nor applied.
            if (platform != null)
            {
                StorageService.ScreenshotsEnable = ViewModel.ScreenshotsEnable;
                platform.SetScreenshotsEnable(StorageService.ScreenshotsEnable);
            }
        }

        private void OnEmailRememberingSwitchToggled(object sender, ToggledEventArgs e)
        {
            StorageService.EmailRemember = ViewModel.EmailRemembering;
        }

        private async void OnOneClickLoginSwitchToggled(object sender, ToggledEventArgs e)
        {
            // The value is stored before navigating, and the accessibility page opens on every
            // change, whether on or off. Showing the stored value in UpdateSettingsPage toggles the
            // switch too, but changes nothing.
            if (StorageService.OneClickLogin == ViewModel.OneClickLogin)
            {
                return;
            }
            StorageService.OneClickLogin = ViewModel.OneClickLogin;
            await Application.Current.MainPage.Navigation.PushAsync(new AccessibilitySettingsPage());
        }

        private void OnIntervalPickerChange(object sender, EventArgs e)
        {
            // The chosen interval number is stored, then shown through the every_n_minutes format;
            // for an interval of 5, the format receives 5.
            StorageService.AutoLockInterval = ViewModel.SelectedInterval.IntervalNumber;
            ViewModel.AutoLockLabelText = string.Format(AppResources.every_n_minutes, ViewModel.SelectedInterval.IntervalNumber);
        }

        private void OnAutoLockSwitchToggled(object sender, ToggledEventArgs e)
        {
            StorageService.AutoLockEnable = ViewModel.AutoLock;
        }

        public void OnUsePinCodeSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Clears any earlier master password entry before the confirmation dialog opens.
            ViewModel.MasterPassword = string.Empty;
            ViewModel.CmpModalDialogVisible = true;
        }

        private SettingsViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Skips the change notification when the same view model is set again.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public void EnableUsePinCodeSwitchToggled()
        {
            // Each call adds one more subscription, so calls should stay paired with
            // DisableUsePinCodeSwitchToggled; detaching lets code set the switch without clearing
            // the master password or opening the dialog.
            UsePinCodeSwitch.Toggled += this.OnUsePinCodeSwitchToggled;
        }
        public void DisableUsePinCodeSwitchToggled()
        {
            UsePinCodeSwitch.Toggled -= this.OnUsePinCodeSwitchToggled;
        }

        /// <summary>
        /// Exposes the named XAML switch to other code.
        /// </summary>
        public Switch PinCodeSwitch { get => UsePinCodeSwitch; }

    }
}
