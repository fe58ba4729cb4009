/*
 * Code-behind for a development page with a panel that rests just below the visible area and
 * slides up to show a menu list. The panel's TranslationY sets its position: Height - Y puts its
 * top at the page bottom, and Height - Panel.Height - Y lines its bottom edge up with the page
 * bottom. Four commands expand the panel, collapse it, or run a search demo. The demo either loads
 * password entries from DataService and SharingService into the view model's BSPMenuItems, or
 * shows a not-found view after a fixed wait. The panel collapses when the page appears or
 * disappears and when a menu item is selected, and OnSizeChanged resets it to the collapsed
 * offset.
 */
#pragma warning disable CS1591

using WelsaZa.Dev.ViewModels;
using WelsaZa.Models;
using WelsaZa.Platform;
using WelsaZa.Services;
using Splat;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace WelsaZa.Dev.Views
{
    public partial class SlidingPanelDevPage : ContentPage
    {
        private Command _expandCommand;
        private Command _collapseCommand;
        private Command _itemsFoundCommand;
        private Command _itemsNotFoundCommand;
        private DevelopmentViewModel _viewModel;

        /// <summary>
        /// Services are resolved before InitializeComponent. The view model becomes the
        /// BindingContext, and its list is reset to three sample items of different types so the
        /// panel has content before any search runs.
        /// </summary>
        public SlidingPanelDevPage()
        {
            _dataService = Locator.Current.GetService<DataService>();
            _sharingService = Locator.Current.GetService<SharingService>();
            InitializeComponent();
            BindingContext = ViewModel = new DevelopmentViewModel();
            ExpandCommand = new Command(async () => await ExecuteExpandSlidingPanelCommand().ConfigureAwait(true));
            CollapseCommand = new Command(async () => await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true));
            ItemsFoundCommand = new Command(async () => await ExecuteItemsFoundCommand().ConfigureAwait(true));
            ItemsNotFoundCommand = new Command(async () => await ExecuteItemsNotFoundCommand().ConfigureAwait(true));
            // The collapsed offset depends on page Height, so it is recomputed on every size
            // change.
            SizeChanged += OnSizeChanged;
            ViewModel.BSPMenuItems.Clear();
            ViewModel.BSPMenuItems.Add(new BSPMenuItem { OpenData = "open_data_1", SecretData = "sercret_data_1", MenuItemType = BSPMenuItemType.CreditCard });
            ViewModel.BSPMenuItems.Add(new BSPMenuItem { OpenData = "open_data_2", SecretData = "sercret_data_2", MenuItemType = BSPMenuItemType.Password });
            ViewModel.BSPMenuItems.Add(new BSPMenuItem { OpenData = "open_data_3", SecretData = "sercret_data_3", MenuItemType = BSPMenuItemType.Unknown });
        }

        public Command ExpandCommand
        {
            get => _expandCommand;
            set
            {
                if (Equals(_expandCommand, value)) return;
                _expandCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CollapseCommand
        {
            get => _collapseCommand;
            set
            {
                if (Equals(_collapseCommand, value)) return;
                _collapseCommand = value;
                OnPropertyChanged();
            }
        }

        public Command ItemsFoundCommand
        {
            get => _itemsFoundCommand;
            set
            {
                if (Equals(_itemsFoundCommand, value)) return;
                _itemsFoundCommand = value;
                OnPropertyChanged();
            }
        }

        public Command ItemsNotFoundCommand
        {
            get => _itemsNotFoundCommand;
            set
            {
                if (Equals(_itemsNotFoundCommand, value)) return;
                _itemsNotFoundCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns to the framework at the first await, so the page is shown while the panel slides
        /// to its collapsed position over 500 ms.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);
        }

        /// <summary>
        ///     Update Collapsed position on Rotation or resizing
        /// </summary>
        public void OnSizeChanged(object sender, EventArgs e)
        {
            // Example: Height 800 and panel Y 500 give 300, which places the panel's top at 800,
            // the page bottom.
            SlidingPanel.TranslationY = Height - SlidingPanel.Y;
        }

        public async Task ExecuteExpandSlidingPanelCommand()
        {
            // Sizes the list to RowHeight times item count, for example 3 rows of 40 give 120. The
            // change is queued to the main thread, so it can land after the slide starts.
            Device.BeginInvokeOnMainThread(() => { SlidingPanelListView.HeightRequest = SlidingPanelListView.RowHeight * ViewModel.BSPMenuItems.Count; });
            // With Height 800, Y 500 and panel height 200, the target is 100, which puts the
            // panel's top at 600 and its bottom at 800. WhenAll over a single task just awaits
            // that task.
            await Task.WhenAll(SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, 300, Easing.SinIn)).ConfigureAwait(true);
        }

        public async Task ExecuteCollapseSlidingPanelCommand()
        {
            await Task.WhenAll(SlidingPanel.TranslateTo(0, Height - SlidingPanel.Y, 500, Easing.SinInOut)).ConfigureAwait(true);
        }

        /// <summary>
        /// Acts only when the sender is a ListView. It collapses the panel, then clears
        /// SelectedItem so the same row can be picked again.
        /// </summary>
        public async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);
                listView.SelectedItem = null;
            }
        }

        async Task ExecuteItemsFoundCommand()
        {
            // Resets the panel to its loading state before it slides up: the list is empty, zero
            // height and hidden, the not-found view is hidden, and the loading view is visible at
            // full opacity.
            ViewModel.BSPMenuItems.Clear();
            SlidingPanelListView.HeightRequest = 0;
            SlidingPanelListView.IsVisible = false;
            NotFoundStackLayout.IsVisible = false;
            LoadingStackLayout.Opacity = 1;
            LoadingStackLayout.IsVisible = true;
            await Task.WhenAll(SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, 500, Easing.SinIn)).ConfigureAwait(true);
            // Filters in memory to one fixed second-level domain. The service must return a
            // non-null sequence, and each entry needs a non-null SecondLevelDomain for ToString.
            var foundEntries = (await _dataService.GetPasswordEntries().ConfigureAwait(true)).Where(p => p.SecondLevelDomain.ToString() == "pikabu.ru").ToList();
            foreach (var entry in foundEntries)
            {
                // Status is fetched one entry at a time. Viewing the password is allowed when
                // there is no status or when AllowSeePwd is non-zero, so only an explicit zero
                // hides it.
                var sharedStatus = await _sharingService.GetSharedStatusBy(entry.Guid).ConfigureAwait(true);
                ViewModel.BSPMenuItems.Add(new BSPMenuItem
                {
                    OpenData = entry.Username,
                    SecretData = entry.Password,
                    MenuItemType = BSPMenuItemType.Password,
                    AllowSeePassword = sharedStatus == null || sharedStatus.AllowSeePwd != 0
                });
            }

            // The loading view fades out first. The list then becomes visible while transparent,
            // its height animates from 0 to RowHeight times count (for example 2 rows of 50 give
            // 100) over 500 ms in 16 ms steps, and it fades in over 600 ms alongside that
            // animation, which is not awaited.
            await LoadingStackLayout.FadeTo(0, 300, Easing.SinIn).ConfigureAwait(true);
            SlidingPanelListView.Opacity = 0;
            SlidingPanelListView.Animate("height_change", input => SlidingPanelListView.HeightRequest = input, 0, SlidingPanelListView.RowHeight * ViewModel.BSPMenuItems.Count, 16, 500, Easing.SinIn);
            SlidingPanelListView.IsVisible = true;
            await SlidingPanelListView.FadeTo(1, 600, Easing.SinIn).ConfigureAwait(true);
            // The loading view is hidden only after the fade-in finishes, so the two never leave a
            // gap.
            LoadingStackLayout.IsVisible = false;
        }

        async Task ExecuteItemsNotFoundCommand()
        {
            // Same reset as the found case, except the not-found view is made visible at zero
            // opacity so it can fade in later.
            ViewModel.BSPMenuItems.Clear();
            SlidingPanelListView.HeightRequest = 0;
            SlidingPanelListView.IsVisible = false;
            NotFoundStackLayout.Opacity = 0;
            NotFoundStackLayout.IsVisible = true;
            LoadingStackLayout.Opacity = 1;
            LoadingStackLayout.IsVisible = true;
            await Task.WhenAll(SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, 500, Easing.SinIn)).ConfigureAwait(true);
            // Waits three seconds with the loading view showing, then cross-fades in sequence:
            // loading out, then not-found in, 300 ms each.
            await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(true);
            await LoadingStackLayout.FadeTo(0, 300, Easing.SinIn).ConfigureAwait(true);
            await NotFoundStackLayout.FadeTo(1, 300, Easing.SinIn).ConfigureAwait(true);
        }

        private DevelopmentViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (Equals(_viewModel, value)) return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only auto-properties, so they can be assigned only in the constructor.
        /// </summary>
        private DataService _dataService { get; }
        private SharingService _sharingService { get; }
    }
}
