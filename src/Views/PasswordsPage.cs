/*
 * Shows the user's password list as tiles and, when a password tile is tapped, opens a sliding
 * panel at the bottom with actions for that entry. Services, view models and the pages it
 * navigates to are resolved from the Splat locator once per page instance, and the page binds to
 * the shared PasswordsViewModel. A tap goes to OnPasswordItemTapped, which fills
 * ViewModel.SlidingPanelMenuItems according to whether the entry was shared with the user and then
 * expands the panel. Choosing a menu row goes to OnMenuItemSelected, which collapses the panel
 * before running the action. Appearing collapses the panel and reloads items for registered users,
 * and disappearing clears the search text and the rows.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Splat;
using Acr.UserDialogs;

using WelsaZa.Services;
using WelsaZa.Controls;
using WelsaZa.ViewModels;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Platform;

using Microsoft.AppCenter.Analytics;

namespace WelsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordsPage : ContentPage
    {
        /// <summary>
        /// Backing fields for the bindable panel commands and title; both commands are assigned in
        /// the constructor.
        /// </summary>
        private Command expandSlidingPanelCommand;
        private Command collapseSlidingPanelCommand;
        private string slidingPanelTitle;
        private PasswordsViewModel viewModel;

        /// <summary>
        /// Each property is resolved from Locator.Current when the page is constructed, so these
        /// types have to be registered before the page is created.
        /// </summary>
        private DataService DataService { get; } = Locator.Current.GetService<DataService>();
        private PopularSitesViewModel PopularSitesViewModel { get; } = Locator.Current.GetService<PopularSitesViewModel>();
        private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();
        private PopularSitesPage PopularSitesPage { get; } = Locator.Current.GetService<PopularSitesPage>();
        private BrowserPage BrowserPage { get; } = Locator.Current.GetService<BrowserPage>();

        private RowItemsService RowItemsService { get; } = Locator.Current.GetService<RowItemsService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
        private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();

        /// <summary>
        /// The setter raises PropertyChanged only when the instance actually changes, so XAML
        /// bindings refresh once per new command.
        /// </summary>
        public Command ExpandSlidingPanelCommand
        {
            get => expandSlidingPanelCommand;
            set
            {
                if (Equals(expandSlidingPanelCommand, value))
                    return;

                expandSlidingPanelCommand = value;
                OnPropertyChanged();
            }
        }
        public Command CollapseSlidingPanelCommand
        {
            get => collapseSlidingPanelCommand;
            set
            {
                if (Equals(collapseSlidingPanelCommand, value))
                    return;

                collapseSlidingPanelCommand = value;
                OnPropertyChanged();
            }
        }
        public string SlidingPanelTitle
        {
            get => slidingPanelTitle;
            set
            {
                // The comparison is ordinal, so a title that differs only in case still counts as
                // a change and is raised.
                if (String.Equals(slidingPanelTitle, value, StringComparison.Ordinal))
                    return;

                slidingPanelTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the tile control named in XAML to code outside the page.
        /// </summary>
        public TileView_old PasswordsTileViewControl => PasswordsTileView;

        public PasswordsPage()
        {
            // The title is set to an empty string before the XAML is loaded, so the first binding
            // reads "" instead of null.
            slidingPanelTitle = "";
            // BindingContext is set before InitializeComponent, so XAML bindings resolve against
            // the view model as soon as they are created.
            BindingContext = ViewModel = PasswordsViewModel;
            InitializeComponent();

            // The subscriptions come after InitializeComponent because that call assigns the
            // PasswordsTileView field.
            PasswordsTileView.OnReconfigureUpdateComplete += OnReconfigureUpdateComplete;
            PasswordsTileView.OnItemTapped += OnPasswordItemTapped;

            // Keeps the collapsed panel just below the bottom edge whenever the page is resized.
            SizeChanged += OnSizeChanged;

            // Command takes a synchronous delegate, so each async method is wrapped in an async
            // lambda and its exceptions surface from that lambda.
            ExpandSlidingPanelCommand = new Command(async () => await ExecuteExpandSlidingPanelCommand().ConfigureAwait(true));
            CollapseSlidingPanelCommand = new Command(async () => await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true));
        }

        /// <summary>
        /// The panel is collapsed first, so it is always hidden when the page shows again;
        /// unregistered users get no reload, and the list stays empty after the clear in
        /// OnDisappearing.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);

            if (!SettingsService.IsRegisteredUser)
                return;

            // The load runs on a thread-pool thread through Task.Run, and the page waits for it to
            // finish.
            await Task.Run(async () => await ViewModel.ExecuteLoadItemsCommand(true).ConfigureAwait(true)).ConfigureAwait(true);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // The clearing is marshalled to the main thread because PasswordListRows and
            // SearchRequest feed bound controls.
            await Device
                .InvokeOnMainThreadAsync(() =>
                {
                    // The collapse is started, not awaited; the rows and search text are cleared
                    // at once, on the main thread, so the next visit starts from an empty list.
                    _ = ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);

                    ViewModel.SearchRequest = string.Empty;
                    ViewModel.PasswordListRows.Clear();
                })
                .ConfigureAwait(true);
        }

        public void OnSizeChanged(object sender, EventArgs e)
        {
            // Moves the panel so its top sits at the page's bottom edge; for example, with Height
            // 800 and SlidingPanel.Y 500 the offset is 300, which places the panel's top at 800,
            // just off-screen.
            SlidingPanel.TranslationY = Height - SlidingPanel.Y;
        }


        /// <summary>
        /// The tile control reports its row count after reconfiguring, and the count is stored on
        /// the view model.
        /// </summary>
        private void OnReconfigureUpdateComplete(int rowItemsCount)
        {
            ViewModel.RowItemsCount = rowItemsCount;
        }

        /// <summary>
        /// The handler is async void, so every failure is caught here and shown as a toast instead
        /// of escaping to the event source.
        /// </summary>
        private async void OnPasswordItemTapped(Guid itemGuid)
        {
            try
            {
                var rowItem = RowItemsService.GetRowItemByGuid(itemGuid);

                // A guid that matches no row item, or an Unknown or Stub item, does nothing.
                if (rowItem == null || rowItem.ItemType == RowItemType.Unknown || rowItem.ItemType == RowItemType.Stub)
                    return;

                // The add tile loads popular sites before pushing their page; its errors are
                // handled by the inner catch, and the method returns without reaching the password
                // branch.
                if (rowItem.ItemType == RowItemType.AddNewItem)
                {
                    try
                    {
                        await PopularSitesViewModel
                            .ExecuteLoadItemsCommand()
                            .ConfigureAwait(true);

                        await Navigation
                            .PushAsync(PopularSitesPage)
                            .ConfigureAwait(true);
                    }
                    catch (Exception e)
                    {
                        e.ReportToAnalytics();
                        DialogsService.ShowErrorToast(e.Message);
                    }
                    return;
                }

                // Only Password items go on to open the panel.
                if (rowItem.ItemType != RowItemType.Password)
                    return;

                var passwordEntry = await DataService
                    .GetPasswordEntryByGuid(itemGuid)
                    .ConfigureAwait(true);

                if (passwordEntry == null)
                {
                    DialogsService.ShowErrorToast("Sorry, Error");
                    return;
                }

                // A non-null status means the entry was shared with the user by someone else,
                // which the Share case reports as read-only.
                bool isSharedPassword = (await SharingService.GetSharedStatusBy(passwordEntry.Guid).ConfigureAwait(true) != null);

                SlidingPanelTitle = passwordEntry.Title;

                // The list is cleared so the previous tap's rows are replaced rather than appended
                // to.
                ViewModel.SlidingPanelMenuItems.Clear();

                ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                {
                    Title = "Launch",
                    IconSource = "ic_browser_blue.png",
                    Type = SlidingPanelMenuItemType.Launch,
                    PasswordEntry = passwordEntry
                });

                // Own entries get Edit and Share, and shared entries get View instead, so the
                // panel holds 6 rows for an own entry and 5 for a shared one.
                if (!isSharedPassword)
                {
                    ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                    {
                        Title = "Edit",
                        IconSource = "ic_blue_edit_mode.png",
                        Type = SlidingPanelMenuItemType.Edit,
                        PasswordEntry = passwordEntry
                    });

                    ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                    {
                        Title = "Share",
                        IconSource = "ic_blue_share_mode.png",
                        Type = SlidingPanelMenuItemType.Share,
                        PasswordEntry = passwordEntry
                    });
                }
                else
                {
                    ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                    {
                        Title = "View",
                        IconSource = "ic_vision.png",
                        Type = SlidingPanelMenuItemType.View,
                        PasswordEntry = passwordEntry
                    });
                }

                ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                {
                    Title = "Copy Password",
                    IconSource = "ic_copy.png",
                    Type = SlidingPanelMenuItemType.CopyPassword,
                    PasswordEntry = passwordEntry
                });

                ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                {
                    Title = "Copy Username",
                    IconSource = "ic_copy.png",
                    Type = SlidingPanelMenuItemType.CopyUsername,
                    PasswordEntry = passwordEntry
                });

                ViewModel.SlidingPanelMenuItems.Add(new SlidingPanelMenuItem
                {
                    Title = "Copy URL",
                    IconSource = "ic_copy.png",
                    Type = SlidingPanelMenuItemType.CopyURL,
                    PasswordEntry = passwordEntry
                });

                // The list height is sized to its rows on the main thread; for example, RowHeight
                // 50 with 6 items gives 300, and 5 items give 250.
                Device.BeginInvokeOnMainThread(
                    () => SlidingPanelListView.HeightRequest = SlidingPanelListView.RowHeight * ViewModel.SlidingPanelMenuItems.Count);

                // The panel expands only after its rows and title are in place.
                await ExecuteExpandSlidingPanelCommand().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Hides any loading dialog still showing before the error toast is displayed.
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
            }
            finally
            {
                // The page's IsBusy is reset whether the tap succeeded or failed.
                IsBusy = false;
            }
        }

        /// <summary>
        /// The search is started on a thread-pool thread and not awaited, so the handler returns at
        /// once and the search's exceptions are not observed here.
        /// </summary>
        private void OnSearchRequest(object sender, EventArgs args)
        {
            _ = Task.Run(async () => await ViewModel.ExecuteSearchCommand().ConfigureAwait(true));
        }

        /// <summary>
        /// The substrate is made visible first so its fade-in can be seen, and both animations run
        /// together for 300 ms. The target offset puts the panel's bottom on the page's bottom
        /// edge; for example, Height 800, panel Height 300 and Y 100 give a target of 400.
        /// </summary>
        public async Task ExecuteExpandSlidingPanelCommand()
        {
            Substrate.IsVisible = true;

            uint finishTime = 300;

            await Task.WhenAll(
                    Substrate.FadeTo(1, finishTime, Easing.SinIn),
                    SlidingPanel.TranslateTo(0, Height - SlidingPanel.Height - SlidingPanel.Y, finishTime, Easing.SinIn)
                )
                .ConfigureAwait(true);
        }
        /// <summary>
        /// Reverses the expand by moving the panel back to the same off-screen offset that
        /// OnSizeChanged uses while fading the substrate out.
        /// </summary>
        private async Task ExecuteCollapseSlidingPanelCommand()
        {
            uint finishTime = 300;

            await Task.WhenAll(
                    SlidingPanel.TranslateTo(0, Height - SlidingPanel.Y, finishTime, Easing.SinIn),
                    Substrate.FadeTo(0, finishTime, Easing.SinIn)
                )
                .ConfigureAwait(true);
            // The substrate is hidden only after the fade ends, and its opacity is reset to 0 so
            // the next expand fades in from 0.
            Substrate.IsVisible = false;
            Substrate.Opacity = 0;
        }

        /// <summary>
        /// The panel is collapsed for every selection event. The list's selection is reset to null
        /// afterwards, which raises this handler again with a null item, and on that pass only the
        /// collapse runs.
        /// </summary>
        private async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await ExecuteCollapseSlidingPanelCommand().ConfigureAwait(true);

            // The platform service provides clipboard access for the copy actions.
            var platform = DependencyService.Get<IPlatform>();

            if (e.SelectedItem is SlidingPanelMenuItem slidingPanelMenuItem)
            {
                switch (slidingPanelMenuItem.Type)
                {
                    case SlidingPanelMenuItemType.Launch:
                        // The entry is marked as used before its URL opens in the browser page.
                        await DataService.UpdatePasswordUsed(slidingPanelMenuItem.PasswordEntry).ConfigureAwait(true);
                        await BrowserPage.ViewModel.OpenUrl(slidingPanelMenuItem.PasswordEntry.Url).ConfigureAwait(true);

                        // Broadcasts a Browser menu item on the "SelectMenuListItem" channel so
                        // subscribers can switch to the browser page.
                        MessagingCenter.Send(Xamarin.Forms.Application.Current, "SelectMenuListItem",
                            new MenuListItem
                            {
                                Title = "Browser",
                                IconSource = "ic_browser_blue.png",
                                TargetType = typeof(BrowserPage),
                                CounterVisible = false,
                                CounterValue = 0,
                                Visible = true
                            });

                        break;
                    // Edit and View both open PasswordPage with PasswordPageType.Edit.
                    case SlidingPanelMenuItemType.Edit:
                    case SlidingPanelMenuItemType.View:
                        await Navigation
                            .PushAsync(new PasswordPage(new PasswordViewModel(slidingPanelMenuItem.PasswordEntry, PasswordPageType.Edit)))
                            .ConfigureAwait(true);

                        break;
                    case SlidingPanelMenuItemType.Share:
                        // Shared status is checked again here; an entry shared with the user only
                        // gets a warning toast that shows the sharer's email and the time
                        // converted from a Unix timestamp.
                        var sharedStatus = await SharingService.GetSharedStatusBy(slidingPanelMenuItem.PasswordEntry.Guid).ConfigureAwait(true);
                        if (sharedStatus != null)
                        {
                            var sharedBy = new User(sharedStatus.User);

                            DialogsService.ShowWarningToast($"This password was shared with you by {sharedBy.Email} at {sharedStatus.Time.UnixTimeStampToDateTime()} and can't be edited or shared.");
                            break;
                        }

                        var sharedUsers = await SharingService.GetSharedStatusWith(slidingPanelMenuItem.PasswordEntry.Guid).ConfigureAwait(true);
                        // With no existing recipients, which covers both null and an empty list,
                        // the page for sharing is pushed; otherwise the page listing current
                        // recipients is pushed.
                        if (sharedUsers == null || sharedUsers.Count == 0)
                        {
                            await Navigation
                                .PushAsync(new SharePasswordPage(slidingPanelMenuItem.PasswordEntry.Title, slidingPanelMenuItem.PasswordEntry.Guid))
                                .ConfigureAwait(true);
                        }
                        else
                        {
                            await Navigation
                                .PushAsync(new SharedWithPage(slidingPanelMenuItem.PasswordEntry.Title, slidingPanelMenuItem.PasswordEntry.Guid))
                                .ConfigureAwait(true);
                        }
                        break;
                    // Each copy action puts one field of the entry on the clipboard and confirms
                    // it with a success toast.
                    case SlidingPanelMenuItemType.CopyPassword:
                        platform.CopyToClipboard(slidingPanelMenuItem.PasswordEntry.Password);
                        DialogsService.ShowSuccessToast(AppResources.password_copied_to_clipboard);
                        break;
                    case SlidingPanelMenuItemType.CopyUsername:
                        platform.CopyToClipboard(slidingPanelMenuItem.PasswordEntry.Username);
                        DialogsService.ShowSuccessToast(AppResources.username_copied_to_clipboard);
                        break;
                    case SlidingPanelMenuItemType.CopyURL:
                        platform.CopyToClipboard(slidingPanelMenuItem.PasswordEntry.Url);
                        DialogsService.ShowSuccessToast("URL copied to clipboard");
                        break;
                }
            }

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// The private view model property raises PropertyChanged only when a different instance is
        /// assigned.
        /// </summary>
        private PasswordsViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }
    }
}
