/*
 * Drives a wallet screen with three tabs (credit cards, bank accounts and personal IDs) whose
 * items are laid out as rows of RowItemsCount items each. Choosing a tab sets WalletActiveTab,
 * repaints the nine tab colours from the application resources and reloads the rows. Loading
 * clears the search text, refreshes data through DataService and asks RowItemsService for the
 * active tab's items. Search does the same with the current SearchRequest, but without the
 * refresh. Both skip their work when RowItemsCount is not positive or IsBusy is set, cut the items
 * into full rows on a background task, and add each row to WalletListRows on the main thread.
 */
namespace WelsaZa.ViewModels {
	public class WalletViewModel : BaseViewModel {
		/// <summary>
		/// The shown tab. UpdateWalletTabs and both loaders switch on it; a value that matches no
		/// case leaves the colours as they were and the list empty.
		/// </summary>
		private WelsaZa.ViewModels.WalletActiveTabType walletActiveTab;
		/// <summary>
		/// The rows bound by the view. They are filled one at a time from a background task, with
		/// each change marshalled to the main thread.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<WelsaZa.Models.ListRow> walletListRows = new System.Collections.ObjectModel.ObservableCollection<WelsaZa.Models.ListRow>();
		/// <summary>
		/// The nine colour fields, three per tab, hold Color.Default until UpdateWalletTabs first
		/// runs.
		/// </summary>
		private Xamarin.Forms.Color creditCardsBackgroundColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color creditCardsIconColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color creditCardsTitleColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color bankAccountsBackgroundColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color bankAccountsIconColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color bankAccountsTitleColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color personalIDsBackgroundColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color personalIDsIconColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Color personalIDsTitleColor = Xamarin.Forms.Color.Default;
		private Xamarin.Forms.Command loadItemsCommand;
		private Xamarin.Forms.Command creditCardsShowCommand;
		private Xamarin.Forms.Command bankAccountsShowCommand;
		private Xamarin.Forms.Command personalIDsShowCommand;
		/// <summary>
		/// Items per row. It must be set above zero before loading, or both loaders return without
		/// fetching anything.
		/// </summary>
		private int rowItemsCount;
		/// <summary>
		/// Starts empty, so a search before any typing sends an empty filter, the same filter the
		/// loader uses.
		/// </summary>
		private string searchRequest = string.Empty;
		private WelsaZa.Services.DataService dataService;
		private WelsaZa.Services.TileItemsService tileItemsService;
		private WelsaZa.Services.RowItemsService rowItemsService;
		private WelsaZa.Services.DialogsService dialogsService;

		/// <summary>
		/// The setters in this class skip equal values, so the view is notified only on real
		/// changes.
		/// </summary>
		public WelsaZa.ViewModels.WalletActiveTabType WalletActiveTab {
			get { return walletActiveTab; }
			set {
				if (walletActiveTab == value) return;
				walletActiveTab = value;
				OnPropertyChanged(nameof(WalletActiveTab));
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<WelsaZa.Models.ListRow> WalletListRows {
			get { return walletListRows; }
			set {
				if (object.Equals(WalletListRows, value)) return;
				walletListRows = value;
				OnPropertyChanged(nameof(WalletListRows));
			}
		}

		public Xamarin.Forms.Color CreditCardsBackgroundColor {
			get { return creditCardsBackgroundColor; }
			set {
				if (creditCardsBackgroundColor == value) return;
				creditCardsBackgroundColor = value;
				OnPropertyChanged(nameof(CreditCardsBackgroundColor));
			}
		}

		public Xamarin.Forms.Color CreditCardsIconColor {
			get { return creditCardsIconColor; }
			set {
				if (creditCardsIconColor == value) return;
				creditCardsIconColor = value;
				OnPropertyChanged(nameof(CreditCardsIconColor));
			}
		}

		public Xamarin.Forms.Color CreditCardsTitleColor {
			get { return creditCardsTitleColor; }
			set {
				if (creditCardsTitleColor == value) return;
				creditCardsTitleColor = value;
				OnPropertyChanged(nameof(CreditCardsTitleColor));
			}
		}

		public Xamarin.Forms.Color BankAccountsBackgroundColor {
			get { return bankAccountsBackgroundColor; }
			set {
				if (bankAccountsBackgroundColor == value) return;
				bankAccountsBackgroundColor = value;
				OnPropertyChanged(nameof(BankAccountsBackgroundColor));
			}
		}

		public Xamarin.Forms.Color BankAccountsIconColor {
			get { return bankAccountsIconColor; }
			set {
				if (bankAccountsIconColor == value) return;
				bankAccountsIconColor = value;
				OnPropertyChanged(nameof(BankAccountsIconColor));
			}
		}

		public Xamarin.Forms.Color BankAccountsTitleColor {
			get { return bankAccountsTitleColor; }
			set {
				if (bankAccountsTitleColor == value) return;
				bankAccountsTitleColor = value;
				OnPropertyChanged(nameof(BankAccountsTitleColor));
			}
		}

		public Xamarin.Forms.Color PersonalIDsBackgroundColor {
			get { return personalIDsBackgroundColor; }
			set {
				if (personalIDsBackgroundColor == value) return;
				personalIDsBackgroundColor = value;
				OnPropertyChanged(nameof(PersonalIDsBackgroundColor));
			}
		}

		public Xamarin.Forms.Color PersonalIDsIconColor {
			get { return personalIDsIconColor; }
			set {
				if (personalIDsIconColor == value) return;
				personalIDsIconColor = value;
				OnPropertyChanged(nameof(PersonalIDsIconColor));
			}
		}

		public Xamarin.Forms.Color PersonalIDsTitleColor {
			get { return personalIDsTitleColor; }
			set {
				if (personalIDsTitleColor == value) return;
				personalIDsTitleColor = value;
				OnPropertyChanged(nameof(PersonalIDsTitleColor));
			}
		}

		public Xamarin.Forms.Command LoadItemsCommand {
			get { return loadItemsCommand; }
			set {
				if (object.Equals(loadItemsCommand, value)) return;
				loadItemsCommand = value;
				OnPropertyChanged(nameof(LoadItemsCommand));
			}
		}

		public Xamarin.Forms.Command CreditCardsShowCommand {
			get { return creditCardsShowCommand; }
			set {
				if (object.Equals(creditCardsShowCommand, value)) return;
				creditCardsShowCommand = value;
				OnPropertyChanged(nameof(CreditCardsShowCommand));
			}
		}

		public Xamarin.Forms.Command BankAccountsShowCommand {
			get { return bankAccountsShowCommand; }
			set {
				if (object.Equals(bankAccountsShowCommand, value)) return;
				bankAccountsShowCommand = value;
				OnPropertyChanged(nameof(BankAccountsShowCommand));
			}
		}

		public Xamarin.Forms.Command PersonalIDsShowCommand {
			get { return personalIDsShowCommand; }
			set {
				if (object.Equals(personalIDsShowCommand, value)) return;
				personalIDsShowCommand = value;
				OnPropertyChanged(nameof(PersonalIDsShowCommand));
			}
		}

		public int RowItemsCount {
			get { return rowItemsCount; }
			set {
				if (rowItemsCount == value) return;
				rowItemsCount = value;
				OnPropertyChanged(nameof(RowItemsCount));
			}
		}

		public string SearchRequest {
			get { return searchRequest; }
			set {
				// The comparison is ordinal, so text that differs only in case still counts as a
				// change.
				if (string.Equals(searchRequest, value, System.StringComparison.Ordinal)) return;
				searchRequest = value;
				OnPropertyChanged(nameof(SearchRequest));
			}
		}

		/// <summary>
		/// These private service properties raise PropertyChanged like the public ones, but here
		/// they are set only by the constructor.
		/// </summary>
		private WelsaZa.Services.DataService DataService {
			get { return dataService; }
			set {
				if (object.Equals(dataService, value)) return;
				dataService = value;
				OnPropertyChanged(nameof(DataService));
			}
		}

		private WelsaZa.Services.TileItemsService TileItemsService {
			get { return tileItemsService; }
			set {
				if (object.Equals(tileItemsService, value)) return;
				tileItemsService = value;
				OnPropertyChanged(nameof(TileItemsService));
			}
		}

		private WelsaZa.Services.RowItemsService RowItemsService {
			get { return rowItemsService; }
			set {
				if (object.Equals(rowItemsService, value)) return;
				rowItemsService = value;
				OnPropertyChanged(nameof(RowItemsService));
			}
		}

		private WelsaZa.Services.DialogsService DialogsService {
			get { return dialogsService; }
			set {
				if (object.Equals(dialogsService, value)) return;
				dialogsService = value;
				OnPropertyChanged(nameof(DialogsService));
			}
		}

		/// <summary>
		/// The tab commands call their handlers synchronously. The load command wraps the async
		/// loader in an async lambda, and the loader catches errors from its own fetch.
		/// </summary>
		public WalletViewModel(WelsaZa.Services.DataService dataService, WelsaZa.Services.TileItemsService tileItemsService, WelsaZa.Services.RowItemsService rowItemsService, WelsaZa.Services.DialogsService dialogsService) {
			DataService = dataService;
			TileItemsService = tileItemsService;
			RowItemsService = rowItemsService;
			DialogsService = dialogsService;
			LoadItemsCommand = new Xamarin.Forms.Command(async () => await ExecuteLoadItemsCommand().ConfigureAwait(true));
			CreditCardsShowCommand = new Xamarin.Forms.Command(ExecuteCreditCardsShowCommand);
			BankAccountsShowCommand = new Xamarin.Forms.Command(ExecuteBankAccountsShowCommand);
			PersonalIDsShowCommand = new Xamarin.Forms.Command(ExecutePersonalIDsShowCommand);
		}

		public async System.Threading.Tasks.Task UpdateWalletTabs() {
			// Reads a colour by key from the application's resource dictionary; the stored value
			// must be a Color or the cast throws, and nothing here catches it.
			Xamarin.Forms.Color GetColor(string key) => (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[key];

			// The active tab gets the three Selected resources and the other two tabs get the
			// plain ones. For example, BankAccounts gives bank accounts
			// TabsPanelBackgroundSelectedColor while credit cards and personal IDs get
			// TabsPanelBackgroundColor.
			switch (WalletActiveTab) {
				case WelsaZa.ViewModels.WalletActiveTabType.CreditCards:
					CreditCardsBackgroundColor = GetColor("TabsPanelBackgroundSelectedColor");
					CreditCardsIconColor = GetColor("TabsPanelIconSelectedColor");
					CreditCardsTitleColor = GetColor("TabsPanelTitleSelectedColor");
					BankAccountsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					BankAccountsIconColor = GetColor("TabsPanelIconColor");
					BankAccountsTitleColor = GetColor("TabsPanelTitleColor");
					PersonalIDsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					PersonalIDsIconColor = GetColor("TabsPanelIconColor");
					PersonalIDsTitleColor = GetColor("TabsPanelTitleColor");
					break;
				case WelsaZa.ViewModels.WalletActiveTabType.BankAccounts:
					CreditCardsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					CreditCardsIconColor = GetColor("TabsPanelIconColor");
					CreditCardsTitleColor = GetColor("TabsPanelTitleColor");
					BankAccountsBackgroundColor = GetColor("TabsPanelBackgroundSelectedColor");
					BankAccountsIconColor = GetColor("TabsPanelIconSelectedColor");
					BankAccountsTitleColor = GetColor("TabsPanelTitleSelectedColor");
					PersonalIDsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					PersonalIDsIconColor = GetColor("TabsPanelIconColor");
					PersonalIDsTitleColor = GetColor("TabsPanelTitleColor");
					break;
				case WelsaZa.ViewModels.WalletActiveTabType.PersonalIDs:
					CreditCardsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					CreditCardsIconColor = GetColor("TabsPanelIconColor");
					CreditCardsTitleColor = GetColor("TabsPanelTitleColor");
					BankAccountsBackgroundColor = GetColor("TabsPanelBackgroundColor");
					BankAccountsIconColor = GetColor("TabsPanelIconColor");
					BankAccountsTitleColor = GetColor("TabsPanelTitleColor");
					PersonalIDsBackgroundColor = GetColor("TabsPanelBackgroundSelectedColor");
					PersonalIDsIconColor = GetColor("TabsPanelIconSelectedColor");
					PersonalIDsTitleColor = GetColor("TabsPanelTitleSelectedColor");
					break;
			}
			// Reloads after recolouring so the list matches the newly chosen tab.
			await ExecuteLoadItemsCommand().ConfigureAwait(true);
		}

		public async System.Threading.Tasks.Task ExecuteLoadItemsCommand() {
			// The reload fetches with an empty filter, so clearing the search text keeps the
			// search box in step with the unfiltered rows shown.
			SearchRequest = string.Empty;
			// With no positive row size no rows can be formed, and the division below would divide
			// by zero, so the loader stops here and also resets IsBusy.
			if (RowItemsCount <= 0) {
				IsBusy = false;
				return;
			}
			// A load or search already running makes this call do nothing, so overlapping calls do
			// not interleave their clears and adds.
			if (IsBusy) {
				return;
			}
			IsBusy = true;
			try {
				var walletItems = new System.Collections.Generic.List<WelsaZa.Models.RowItem>();
				// Fetching and row building run on a thread-pool task; only the changes to
				// WalletListRows go back to the main thread.
				await System.Threading.Tasks.Task.Run(async () => {
					// The list is emptied before any data is fetched, so a failure leaves it empty
					// rather than showing the old rows. The rows change on the main thread, where
					// the list bound to them is.
					await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => WalletListRows.Clear());
					// Refreshes the data before the row items are read; the search path does not
					// make this call.
					await DataService.GetData().ConfigureAwait(true);
					switch (WalletActiveTab) {
						case WelsaZa.ViewModels.WalletActiveTabType.CreditCards:
							walletItems = await RowItemsService.GetCreditCardRowItems(RowItemsCount, "").ConfigureAwait(true);
							break;
						case WelsaZa.ViewModels.WalletActiveTabType.BankAccounts:
							walletItems = await RowItemsService.GetBankAccountRowItems(RowItemsCount, "").ConfigureAwait(true);
							break;
						case WelsaZa.ViewModels.WalletActiveTabType.PersonalIDs:
							walletItems = await RowItemsService.GetPersonalIDsRowItems(RowItemsCount, "").ConfigureAwait(true);
							break;
					}
					// Integer division keeps only full rows. For example, 7 items with
					// RowItemsCount 3 give 2 rows of 3, and the seventh item is not shown.
					int rowsCount = walletItems.Count / RowItemsCount;
					for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++) {
						var listRow = new WelsaZa.Models.ListRow();
						// Row rowIndex takes RowItemsCount items starting at rowIndex *
						// RowItemsCount; with 3 per row, row 1 takes items 3, 4 and 5.
						foreach (var rowItem in walletItems.GetRange(rowIndex * RowItemsCount, RowItemsCount)) {
							listRow.RowItems.Add(rowItem);
						}
						// Each row is added as soon as it is built, so the list fills in row by
						// row.
						await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => WalletListRows.Add(listRow));
					}
				}).ConfigureAwait(true);
			} catch (System.Exception exception) {
				// Errors from fetching or building are reported and shown as a toast, and any rows
				// added before the failure stay in the list.
				WelsaZa.Helpers.ExceptionExtension.ReportToAnalytics(exception);
				DialogsService.ShowErrorToast(exception.Message);
			} finally {
				// Cleared in finally so that a failure does not leave the screen busy and block
				// later loads or searches.
				IsBusy = false;
			}
		}

		/// <summary>
		/// Works like the loader, but filters by SearchRequest, keeps the search text, and does not
		/// refresh the data first.
		/// </summary>
		public async System.Threading.Tasks.Task ExecuteSearchCommand() {
			if (RowItemsCount <= 0) {
				IsBusy = false;
				return;
			}
			if (IsBusy) {
				return;
			}
			IsBusy = true;
			try {
				var walletItems = new System.Collections.Generic.List<WelsaZa.Models.RowItem>();
				await System.Threading.Tasks.Task.Run(async () => {
					// Empties the list before fetching, so a failed search leaves it empty rather
					// than showing the previous rows.
					await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => WalletListRows.Clear());
					switch (WalletActiveTab) {
						case WelsaZa.ViewModels.WalletActiveTabType.CreditCards:
							walletItems = await RowItemsService.GetCreditCardRowItems(RowItemsCount, SearchRequest).ConfigureAwait(true);
							break;
						case WelsaZa.ViewModels.WalletActiveTabType.BankAccounts:
							walletItems = await RowItemsService.GetBankAccountRowItems(RowItemsCount, SearchRequest).ConfigureAwait(true);
							break;
						case WelsaZa.ViewModels.WalletActiveTabType.PersonalIDs:
							walletItems = await RowItemsService.GetPersonalIDsRowItems(RowItemsCount, SearchRequest).ConfigureAwait(true);
							break;
					}
					// The same full-row rule as the loader applies, so a trailing partial row is
					// dropped.
					int rowsCount = walletItems.Count / RowItemsCount;
					for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++) {
						var listRow = new WelsaZa.Models.ListRow();
						foreach (var rowItem in walletItems.GetRange(rowIndex * RowItemsCount, RowItemsCount)) {
							listRow.RowItems.Add(rowItem);
						}
						await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => WalletListRows.Add(listRow));
					}
				}).ConfigureAwait(true);
			} catch (System.Exception exception) {
				WelsaZa.Helpers.ExceptionExtension.ReportToAnalytics(exception);
				DialogsService.ShowErrorToast(exception.Message);
			} finally {
				IsBusy = false;
			}
		}

		/// <summary>
		/// Sets the tab and starts UpdateWalletTabs without awaiting it. The recolouring runs
		/// before this returns, while the reload carries on in the background.
		/// </summary>
		public void ExecuteCreditCardsShowCommand() {
			WalletActiveTab = WelsaZa.ViewModels.WalletActiveTabType.CreditCards;
			UpdateWalletTabs().ConfigureAwait(true);
		}

		/// <summary>
		/// Tapping the tab that is already active still recolours and reloads, because only the
		/// setter skips equal values.
		/// </summary>
		public void ExecuteBankAccountsShowCommand() {
			WalletActiveTab = WelsaZa.ViewModels.WalletActiveTabType.BankAccounts;
			UpdateWalletTabs().ConfigureAwait(true);
		}

		/// <summary>
		/// Same pattern as the other two tab handlers, for personal IDs.
		/// </summary>
		public void ExecutePersonalIDsShowCommand() {
			WalletActiveTab = WelsaZa.ViewModels.WalletActiveTabType.PersonalIDs;
			UpdateWalletTabs().ConfigureAwait(true);
		}
	}
}
