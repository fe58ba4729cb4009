using System;
using WelsaZa.Platform;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    /// <summary>
    /// Opened from the settings page each time one-click login is switched on or off: the
    /// platform's accessibility service has to be enabled or disabled to match, which only the
    /// platform's own settings screen can do.
    /// </summary>
    public partial class AccessibilitySettingsPage : ContentPage
    {
        public AccessibilitySettingsPage()
        {
            InitializeComponent();
        }

        private void OnOpenSettingsClick(object sender, EventArgs args)
        {
            DependencyService.Get<IPlatform>().OpenPlatformSettingsActivity();
        }
    }
}
