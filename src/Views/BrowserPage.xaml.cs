/*
 * Hosts a WebView whose navigation events go to a BrowserViewModel, and animates a bottom sliding
 * panel together with a dimming Substrate overlay. The panel is kept below the visible area by
 * OnSizeChanged and by the collapse method, and expanding slides it up so its bottom edge meets
 * the page bottom. Loading results into the panel runs as public steps: the loading step comes
 * first, then either the nothing step or the fill-data step, which fade the layouts that the
 * loading step prepared. Choosing a menu item collapses the panel before the view model handles
 * the item.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using WelsaZa.Constants;
using WelsaZa.Controls;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.ViewModels.Abstract;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Splat;

namespace WelsaZa.Views
{
    public partial class BrowserPage : ContentPage
    {
        private Command expandSlidingPanelCommand;
        private Command collapseSlidingPanelCommand;
        private BrowserViewModel viewModel;

        public Command ExpandSlidingPanelCommand
        {
            get { return expandSlidingPanelCommand; }
            set
            {
                if (Equals(expandSlidingPanelCommand, value))
                {
                    return;
                }
                expandSlidingPanelCommand = value;
                OnPropertyChanged(nameof(ExpandSlidingPanelCommand));
            }
        }

        public Command CollapseSlidingPanelCommand
        {
            get { return collapseSlidingPanelCommand; }
            set
            {
                if (Equals(collapseSlidingPanelCommand, value))
                {
                    return;
                }
                collapseSlidingPanelCommand = value;
                OnPropertyChanged(nameof(CollapseSlidingPanelCommand));
            }
        }

        public BrowserPage()
        {
            InitializeComponent();
            // The view model gets both the WebView and this page, and the same instance also
            // becomes the binding context of the navigation bar.
            BindingContext = ViewModel = new BrowserViewModel(WebViewer, this);
            NavigationBar.BindingContext = BindingContext;
            SizeChanged += OnSizeChanged;
            ExpandSlidingPanelCommand = new Command(async () => await ExecuteExpandSlidingPanelCommand());
            CollapseSlidingPanelCommand = new Command(async () => await ExecuteCollapseSlidingPanelCommand());
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Collapsing on every appearance and disappearance means the panel and overlay always
            // start hidden when the page is shown again.
            await ExecuteCollapseSlidingPanelCommand();
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            await ExecuteCollapseSlidingPanelCommand();
        }

        public void OnSizeChanged(object sender, EventArgs e)
        {
            // Moves the panel down by the gap between its top and the page bottom, so it sits just
            // off screen; e.g. Height 800 and Y 600 give TranslationY 200, putting its top at 800.
            SlidingPanel.TranslationY = Height - SlidingPanel.Y;
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        => await ViewModel.OnNavigated(sender, e);

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        => await ViewModel.OnNavigating(sender, e);

        public bool TryGoBack()
        {
            // Returning false lets OnBackButtonPressed fall through to the base behaviour once the
            // WebView has no history left.
            if (!WebViewer.CanGoBack)
            {
                return false;
            }
            WebViewer.GoBack();
            return true;
        }

        protected override bool OnBackButtonPressed()
        {
            return TryGoBack() || base.OnBackButtonPressed();
        }

        public async Task ExecuteExpandSlidingPanelCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // List height is RowHeight times the item count, e.g. 44 × 5 = 220; unlike the
                // fill-data step, this height is not capped and is set on the main thread,
                // possibly after the animation has started.
                SlidingPanelListView.HeightRequest = SlidingPanelListView.RowHeight * ViewModel.BSPMenuItems.Count;
            });

            Substrate.IsVisible = true;
            // Target translation Height − panel height − Y puts the panel bottom at the page
            // bottom, e.g. 800 − 300 − 600 = −100.
            await Task.WhenAll(
                Substrate.FadeTo(1, 300, Easing.SinIn),
                SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, 300, Easing.SinIn));
        }

        public async Task ExecuteBSPExpandLoadingStepCommand()
        {
            // Emptying and hiding the list leaves the loading layout as the only visible content;
            // the not-found layout is made visible at opacity 0 so the nothing step can fade it
            // in.
            ViewModel.BSPMenuItems.Clear();
            SlidingPanelListView.HeightRequest = 0;
            SlidingPanelListView.IsVisible = false;

            NotFoundStackLayout.Opacity = 0;
            NotFoundStackLayout.IsVisible = true;
            LoadingStackLayout.Opacity = 1;
            LoadingStackLayout.IsVisible = true;

            Substrate.IsVisible = true;
            await Task.WhenAll(
                Substrate.FadeTo(1, 300, Easing.SinIn),
                SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, 300, Easing.SinIn));
        }

        public async Task ExecuteBSPExpandNothingStepCommand()
        {
            // The fades run one after the other, so the change from loading to not-found takes 600
            // ms in total.
            await LoadingStackLayout.FadeTo(0, 300, Easing.SinIn);
            await NotFoundStackLayout.FadeTo(1, 300, Easing.SinIn);
        }

        public async Task ExecuteBSPExpandFillDataStepCommand()
        {
            await LoadingStackLayout.FadeTo(0, 300, Easing.SinIn);

            SlidingPanelListView.Opacity = 0;
            Action<double> heightChange = (input) => SlidingPanelListView.HeightRequest = input;
            double start = 0;
            double end = SlidingPanelListView.RowHeight * ViewModel.BSPMenuItems.Count;

            // Caps the list at half the page height, e.g. 10 rows × 50 = 500 on an 800-high page
            // becomes 400.
            if (end > Height / 2)
            {
                end = Height / 2;
            }

            uint rate = 16;
            uint length = 500;
            Easing easing = Easing.SinIn;

            // The height animation is not awaited: it grows the list from 0 over 500 ms in 16 ms
            // frames while the 600 ms fade below runs, and the status layouts are hidden only
            // after the fade ends.
            SlidingPanelListView.Animate("height_change", heightChange, start, end, rate, length, easing);
            SlidingPanelListView.IsVisible = true;
            await SlidingPanelListView.FadeTo(1, 600, Easing.SinIn);

            LoadingStackLayout.IsVisible = false;
            NotFoundStackLayout.IsVisible = false;
        }

        public async Task ExecuteCollapseSlidingPanelCommand()
        {
            await Task.WhenAll(SlidingPanel.TranslateTo(0, Height - SlidingPanel.Y, 300, Easing.SinIn),
                Substrate.FadeTo(0, 300, Easing.SinIn));
            // Hiding the overlay after the fade keeps it from covering the page, and resetting
            // Opacity to 0 makes the next FadeTo(1) start from transparent.
            Substrate.IsVisible = false;
            Substrate.Opacity = 0;
        }

        public async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(sender is ListView listView))
            {
                return;
            }

            // Collapsing before the view model acts on the item hides the panel while the
            // selection is handled.
            await ExecuteCollapseSlidingPanelCommand();
            if (e.SelectedItem is BSPMenuItem item)
            {
                await ViewModel.OnBSPMenuItemSelected(item);
            }
            // Clearing the selection lets the same item be tapped again; the resulting null
            // selection fails the BSPMenuItem check but still runs the collapse.
            listView.SelectedItem = null;
        }

        public BrowserViewModel ViewModel
        {
            get => viewModel;

            set
            {
                if (Equals(viewModel, value))
                {
                    return;
                }
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
    }
}
