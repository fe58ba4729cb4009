using WelsaZa.Dev.Views;
using WelsaZa.Models;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Dev.ViewModels
{
    /// <summary>
    /// View model of the developer screens: it runs what DevelopmentService offers (login with
    /// data load, test entries, the developer pages) and holds the rows of the sliding panel test.
    /// </summary>
    public class DevelopmentViewModel : BaseViewModel
    {
        private string password = string.Empty;
        private int entriesCount = 10;

        public ObservableCollection<BSPMenuItem> BSPMenuItems { get; } = new ObservableCollection<BSPMenuItem>();

        /// <summary>
        /// Master password of the account that LoginAndGetDataCommand signs in with; Email is the
        /// account's address.
        /// </summary>
        public string Password
        {
            get => password;
            set
            {
                if (Equals(password, value)) return;
                password = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// How many entries each of the Create commands makes; the service's default is 10.
        /// </summary>
        public int EntriesCount
        {
            get => entriesCount;
            set
            {
                if (Equals(entriesCount, value)) return;
                entriesCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The stored switch of the login cache: while it is on, LoginAndGetDataCommand replays the
        /// salt and the data of the first load instead of asking the server again.
        /// </summary>
        public bool DevCacheEnabled
        {
            get => StorageService.DevCacheEnabled;
            set
            {
                if (DevCacheEnabled == value) return;
                StorageService.DevCacheEnabled = value;
                OnPropertyChanged();
            }
        }

        public Command LoginAndGetDataCommand { get; }
        public Command CreatePasswordsCommand { get; }
        public Command CreateCreditCardsCommand { get; }
        public Command CreatePersonalIDsCommand { get; }
        public Command GoToPasswordPageCommand { get; }
        public Command GoToWalletPageCommand { get; }
        public Command GoToBrowserPageCommand { get; }
        public Command GoToSlidingPanelDevPageCommand { get; }
        public Command GoToDesignDevPageCommand { get; }
        public Command GoToTileViewDevPageCommand { get; }
        public Command GoToIconViewDevPageCommand { get; }
        public Command GoToDraftDevPageCommand { get; }
        public Command GoToSecurePasswordDevPageCommand { get; }
        public Command GoToNavigationBarTestPageCommand { get; }

        private DevelopmentService DevelopmentService { get; } = Locator.Current.GetService<DevelopmentService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private StorageService StorageService { get; } = Locator.Current.GetService<StorageService>();

        /// <summary>
        /// ctor
        /// </summary>
        public DevelopmentViewModel()
        {
            LoginAndGetDataCommand = new Command(async () => await ExecuteLoginAndGetDataCommand().ConfigureAwait(true));
            CreatePasswordsCommand = new Command(async () => await DevelopmentService.CreatePasswords(EntriesCount).ConfigureAwait(true));
            CreateCreditCardsCommand = new Command(async () => await DevelopmentService.CreateCreditCards(EntriesCount).ConfigureAwait(true));
            CreatePersonalIDsCommand = new Command(async () => await DevelopmentService.CreatePersonalIDs(EntriesCount).ConfigureAwait(true));
            GoToPasswordPageCommand = new Command(async () => await DevelopmentService.GoToPasswordPage().ConfigureAwait(true));
            GoToWalletPageCommand = new Command(async () => await DevelopmentService.GoToWalletPage().ConfigureAwait(true));
            GoToBrowserPageCommand = new Command(async () => await DevelopmentService.GoToBrowserPage().ConfigureAwait(true));
            GoToSlidingPanelDevPageCommand = new Command(async () => await DevelopmentService.GoToSlidingPanelDevPage().ConfigureAwait(true));
            GoToDesignDevPageCommand = new Command(async () => await DevelopmentService.GoToDesignDevPage().ConfigureAwait(true));
            GoToTileViewDevPageCommand = new Command(async () => await DevelopmentService.GoToTileViewDevPage().ConfigureAwait(true));
            GoToIconViewDevPageCommand = new Command(async () => await DevelopmentService.GoToIconViewDevPage().ConfigureAwait(true));
            GoToDraftDevPageCommand = new Command(async () => await PushPage(new DraftDevPage()).ConfigureAwait(true));
            GoToSecurePasswordDevPageCommand = new Command(async () => await PushPage(new SecurePasswordDevPage()).ConfigureAwait(true));
            GoToNavigationBarTestPageCommand = new Command(async () => await PushPage(new NavigationBarTestPage()).ConfigureAwait(true));
        }

        /// <summary>
        /// Signs in with Email and Password and loads the account's data. A failed login is shown
        /// as an error toast, as the service does for its other tasks.
        /// </summary>
        public async Task ExecuteLoginAndGetDataCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                DialogsService.ShowLoadingDialog($"Logging in as {Email}...");
                await DevelopmentService.LoginAndGetData(Email, Password).ConfigureAwait(true);
                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast(Email);
            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                DialogsService.ShowErrorToast(e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Developer pages are pushed on top of the current stack, like the service's GoTo methods
        /// do, so back navigation returns here.
        /// </summary>
        private static async Task PushPage(Page page)
        {
            await Application.Current.MainPage.Navigation.PushAsync(page).ConfigureAwait(true);
        }
    }
}
