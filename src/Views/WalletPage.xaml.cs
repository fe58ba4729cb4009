/*
 * Code-behind for the wallet page, bound to a wallet view model taken from the Splat locator. When
 * the page appears it refreshes the wallet tabs for registered users, and when it leaves it clears
 * the search text and rows. The tile view raises two events. A reconfigure result sets the row
 * count and loads items. A tap looks up the row item by Guid and pushes a credit card, bank
 * account or personal ID page in create or edit mode.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using WelsaZa.Controls;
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
    [DesignTimeVisible(false)]
    public partial class WalletPage
    {
        private WalletViewModel _viewModel;

        /// <summary>
        /// Each service is resolved once from Splat's Locator when the page object is created and
        /// kept for the page's lifetime.
        /// </summary>
        private DataService DataService { get; } = Locator.Current.GetService<DataService>();
        private WalletViewModel WalletViewModel { get; } = Locator.Current.GetService<WalletViewModel>();
        private RowItemsService RowItemsService { get; } = Locator.Current.GetService<RowItemsService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();

        /// <summary>
        /// Backing property for the bound view model; equal assignments are ignored, and others
        /// raise a change notice.
        /// </summary>
        private WalletViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if(Equals(_viewModel, value)) return;
                _viewModel = value;
                
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the tile view element to code outside the page.
        /// </summary>
        public TileView_old WalletTileViewControl => WalletTileView;
        
        public WalletPage()
        {
            // The view model becomes the binding context before InitializeComponent, so bindings
            // built from the markup resolve against it at once. The tile view handlers are
            // attached afterwards, once InitializeComponent has created the page's elements.
            BindingContext = ViewModel = WalletViewModel;
            InitializeComponent();
            WalletTileView.OnReconfigureUpdateComplete += OnReconfigureUpdateComplete;
            WalletTileView.OnItemTapped += OnWalletItemTapped;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Unregistered users get no wallet refresh.
            if(!SettingsService.IsRegisteredUser)
                return;
            // UpdateWalletTabs runs on a thread-pool thread through Task.Run, and the method
            // resumes after it completes.
            await Task.Run(async () =>
            {
                await ViewModel.UpdateWalletTabs().ConfigureAwait(true);
            }).ConfigureAwait(true);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The search text and rows are reset on the main thread every time the page leaves,
            // so the next OnAppearing refreshes from an empty list.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ViewModel.SearchRequest = string.Empty;
                ViewModel.WalletListRows.Clear();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Keeps RowItemsCount in step with the number of rows the tile view reports after each
        /// reconfigure, then loads the rows.
        /// </summary>
        private void OnReconfigureUpdateComplete(int rowItemsCount)
        {
            ViewModel.RowItemsCount = rowItemsCount;
            // Runs after RowItemsCount is set, so the load sees the reported count; the command is
            // given no parameter.
            ViewModel.LoadItemsCommand.Execute(null);
        }
        
        private async void OnWalletItemTapped(Guid itemGuid)
        {
            // The loading dialog covers only the row lookup. It is hidden before any navigation or
            // data fetch, both when the tap is ignored and before the switch.
            DialogsService.ShowLoadingDialog(AppResources.please_wait);
            var item = RowItemsService.GetRowItemByGuid(itemGuid);
            // Missing rows, and rows of type Unknown or Stub, open nothing.
            if (item == null || item.ItemType == RowItemType.Unknown || item.ItemType == RowItemType.Stub)
            {
                DialogsService.HideLoadingDialog();
                return;
            }
            DialogsService.HideLoadingDialog();
            switch (item.ItemType)
            {
                // Add-new rows build an empty entry with a fresh Guid and open its page in Create
                // mode; nothing is read from DataService.
                case RowItemType.AddNewCreditCard:
                    var cardEntry = new CreditCardEntry { Guid = Guid.NewGuid() };
                    var cardVm = new CreditCardViewModel(cardEntry, CreditCardPageType.Create);
                    await Navigation.PushAsync(new CreditCardPage(cardVm)).ConfigureAwait(true);
                    break;
                case RowItemType.CreditCard:
                    // Existing rows reuse the tapped Guid as the key for the stored entry. If none
                    // is found, an error toast is shown and no page opens.
                    var foundCardEntry = await DataService.GetCreditCardEntryByGuid(itemGuid).ConfigureAwait(true);
                    if (foundCardEntry == null)
                    {
                        DialogsService.ShowErrorToast("Something went wrong");
                        return;
                    }
                    DialogsService.HideLoadingDialog();
                    await Navigation.PushAsync(new CreditCardPage(new CreditCardViewModel(foundCardEntry, CreditCardPageType.Edit))).ConfigureAwait(true);
                    break;
                case RowItemType.AddNewBankAccount:
                    var bankAccountEntry = new BankAccountEntry { Guid = Guid.NewGuid() };
                    var bankAccountVm = new BankAccountViewModel(bankAccountEntry, BankAccountPageType.Create);
                    await Navigation.PushAsync(new BankAccountPage(bankAccountVm)).ConfigureAwait(true);
                    break;
                case RowItemType.BankAccount:
                    var foundAccountEntry =
                        await DataService.GetBankAccountEntryByGuid(itemGuid).ConfigureAwait(true);
                    if (foundAccountEntry == null)
                    {
                        DialogsService.ShowErrorToast("Something went wrong");
                        return;
                    }
                    DialogsService.HideLoadingDialog();
                    await Navigation.PushAsync(new BankAccountPage(new BankAccountViewModel(foundAccountEntry, BankAccountPageType.Edit))).ConfigureAwait(true);
                    break;
                case RowItemType.AddNewPersonalIDs:
                    var personalIdsEntry = new PersonalIDsEntry { Guid = Guid.NewGuid() };
                    // New personal IDs start as the DriverLicense type.
                    var personalIdsVm = new PersonalIDsViewModel(personalIdsEntry, PersonalIDsPageType.Create, PersonalIDsPageType.DriverLicense);
                    await Navigation.PushAsync(new PersonalIDsPage(personalIdsVm)).ConfigureAwait(true);
                    break;
                case RowItemType.PersonalIDs:
                    var foundPersonalIDsEntry =
                        await DataService.GetPersonalIDsEntryByGuid(itemGuid).ConfigureAwait(true);
                    if (foundPersonalIDsEntry == null)
                    {
                        DialogsService.ShowErrorToast("Something went wrong");
                        return;
                    }
                    PersonalIDsPageType personalIDsPageType;
                    // The stored PersonalType code picks the page type: "tdl" gives DriverLicense,
                    // "tss" SocialSecurity, "tp" Passport and "tm" Membership. Any other code,
                    // including null, gives None. For example, an entry with "tp" opens an Edit
                    // page of type Passport.
                    switch (foundPersonalIDsEntry.PersonalType)
                    {
                        case "tdl":
                            personalIDsPageType = PersonalIDsPageType.DriverLicense;
                            break;
                        case "tss":
                            personalIDsPageType = PersonalIDsPageType.SocialSecurity;
                            break;
                        case "tp":
                            personalIDsPageType = PersonalIDsPageType.Passport;
                            break;
                        case "tm":
                            personalIDsPageType = PersonalIDsPageType.Membership;
                            break;
                        default:
                            personalIDsPageType = PersonalIDsPageType.None;
                            break;
                    }
                    DialogsService.HideLoadingDialog();
                    await Navigation.PushAsync(new PersonalIDsPage(new PersonalIDsViewModel(foundPersonalIDsEntry, PersonalIDsPageType.Edit, personalIDsPageType))).ConfigureAwait(true);
                    break;
                // Any other row type shows the generic error toast and opens nothing.
                default:
                    DialogsService.ShowErrorToast("Something went wrong");
                    break;
            }
        }
        
        private void OnSearchRequest(object sender, EventArgs e)
        {
            // Starts the search on a thread-pool thread and returns at once; the handler neither
            // waits for it nor observes its result.
            Task.Run(async () => { await ViewModel.ExecuteSearchCommand().ConfigureAwait(true);});
        }
    }
}
