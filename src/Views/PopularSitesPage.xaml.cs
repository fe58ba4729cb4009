/*
 * Shows popular sites in a tile view and turns a tapped tile into a new password entry. The
 * services and view model are resolved from Splat's Locator. After each reconfigure, the tile view
 * reports its row size and the view model reloads. A tap looks up the row item by Guid and opens
 * PasswordPage in create mode, prefilled with the current login and, for a popular site, its
 * title, link and host.
 */
using System;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopularSitesPage
    {
        #region -- Private properties --

        private DataService DataService { get; }

        private PopularSitesViewModel PopularSitesViewModel { get; }

        private SettingsService SettingsService { get; }

        private RowItemsService RowItemsService { get; }
        #endregion

        #region -- Public properties --

        /// <summary>
        /// Gives other code access to the tile view control named in XAML.
        /// </summary>
        public Controls.TileView_old PopularSiteTileViewControl => PopularSitesTileView;

        #endregion

        #region -- ViewModel --

        private PopularSitesViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (Equals(_viewModel, value))
                {
                    return;
                }
                _viewModel = value;
                OnPropertyChanged();
            }
        }
        private PopularSitesViewModel _viewModel;

        #endregion

        #region -- Ctor --

        public PopularSitesPage()
        {
            DataService = Locator.Current.GetService<DataService>();
            PopularSitesViewModel = Locator.Current.GetService<PopularSitesViewModel>();
            SettingsService = Locator.Current.GetService<SettingsService>();
            RowItemsService = Locator.Current.GetService<RowItemsService>();
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against the view model when they are created. The event hookups must come after,
            // because the tile view exists only once InitializeComponent has run.
            BindingContext = ViewModel = PopularSitesViewModel;
            InitializeComponent();
            PopularSitesTileView.OnReconfigureUpdateComplete += OnReconfigureUpdateComplete;
            PopularSitesTileView.OnItemTapped += OnPopularSiteItemTapped;
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// The tile view reports how many row items it laid out after each reconfigure, and this is
        /// copied to the view model, which then loads the sites in rows of that many.
        /// </summary>
        private void OnReconfigureUpdateComplete(int rowItemsCount)
        {
            ViewModel.RowItemsCount = rowItemsCount;
            ViewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// This async void event handler returns early for an unknown Guid and for Unknown or Stub
        /// items. Each new entry gets a fresh Guid and the current login as username. Item types
        /// other than PopularSite and AddNewSite open nothing.
        /// </summary>
        private async void OnPopularSiteItemTapped(Guid itemGuid)
        {
            var rowItem = RowItemsService.GetRowItemByGuid(itemGuid);
            if (rowItem == null || rowItem.ItemType == RowItemType.Unknown || rowItem.ItemType == RowItemType.Stub)
            {
                return;
            }

            var newPassword = new PasswordEntry()
            {
                Guid = Guid.NewGuid(),
                Username = SettingsService.Login
            };

            PasswordViewModel passwordViewModel = null;
            switch (rowItem.ItemType)
            {
                case RowItemType.PopularSite:
                    newPassword.Title = rowItem.Title;
                    newPassword.MobileLink = newPassword.MobileLink;
                    newPassword.Url = rowItem.Link;
                    newPassword.Hostname = Uri.IsWellFormedUriString(rowItem.Link, UriKind.Absolute)
                        ? new Uri(rowItem.Link).Host
                        : rowItem.Link;
                    newPassword.Username = SettingsService.Login;
                    passwordViewModel = new PasswordViewModel(newPassword, PasswordPageType.Create);
                    await Navigation.PushAsync(new PasswordPage(passwordViewModel));
                    break;
                case RowItemType.AddNewSite:
                    passwordViewModel = new PasswordViewModel(newPassword, PasswordPageType.Create);
                    await Navigation.PushAsync(new PasswordPage(passwordViewModel));
                    break;
            }
        }

        #endregion
    }
}
