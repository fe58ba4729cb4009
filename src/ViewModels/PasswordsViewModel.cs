/*
 * Holds the password list page's state: rows of password items grouped RowItemsCount to a row, a
 * search text, and the services it is given. ExecuteLoadItemsCommand refreshes data through
 * DataService and then rebuilds the rows. ExecuteSearchCommand rebuilds them from the current
 * SearchRequest without a refresh. Both need RowItemsCount above zero and use IsBusy to refuse a
 * second run while one is in progress. Both change PasswordListRows only on the main thread. A
 * full load can also queue a shared-password check once its rows are built.
 */
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    public class PasswordsViewModel : BaseViewModel
    {
        private Command loadItemsCommand;
        /// <summary>
        /// Items per list row. Zero or less makes both loaders return at once, which also keeps the
        /// row division from dividing by zero.
        /// </summary>
        private int rowItemsCount;
        private DataService dataService;
        private TileItemsService tileItemsService;
        private RowItemsService rowItemsService;
        private DialogsService dialogsService;
        private SharingService sharingService;
        /// <summary>
        /// Cleared and refilled in place by the loaders rather than replaced, so views bound to
        /// this instance see each clear and add.
        /// </summary>
        private ObservableCollection<ListRow> passwordListRows = new ObservableCollection<ListRow>();
        /// <summary>
        /// Filter text that ExecuteSearchCommand passes to RowItemsService; a full load resets it
        /// to empty.
        /// </summary>
        private string searchRequest = string.Empty;

        public ObservableCollection<ListRow> PasswordListRows
        {
            get => passwordListRows;
            set
            {
                if (Equals(PasswordListRows, value))
                {
                    return;
                }

                this.passwordListRows = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SlidingPanelMenuItem> SlidingPanelMenuItems { get; } =
            new ObservableCollection<SlidingPanelMenuItem>();

        /// <summary>
        /// Unlike PasswordViewModel, this class receives its services through the constructor.
        /// LoadItemsCommand always runs a load that includes the shared-password check.
        /// </summary>
        public PasswordsViewModel(
            SharingService sharingService,
            DataService dataService,
            TileItemsService tileItemsService,
            RowItemsService rowItemsService,
            DialogsService dialogsService)
        {
            this.SharingService = sharingService;
            this.DataService = dataService;
            this.TileItemsService = tileItemsService;
            this.RowItemsService = rowItemsService;
            this.DialogsService = dialogsService;
            this.LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand().ConfigureAwait(true));
        }

        /// <summary>
        /// Clears on the calling thread, whereas the loaders send every change to the main thread.
        /// </summary>
        public void ClearPasswordListRows()
        {
            PasswordListRows.Clear();
        }

        public async Task ExecuteLoadItemsCommand(bool checkSharedPasswords = true)
        {
            // Clearing the search first makes the reloaded list unfiltered, and anything bound to
            // SearchRequest sees the empty text.
            this.SearchRequest = string.Empty;

            // A non-positive row size ends the call with IsBusy cleared and the rows unchanged.
            if (this.RowItemsCount <= 0)
            {
                IsBusy = false;
                return;
            }

            // While a run is in progress, a further call returns at once without touching the
            // rows.
            if (IsBusy) return;
            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    List<RowItem> passwordItems = new List<RowItem>();

                    await Task.Run(async () =>
                    {
                        // The rows change on the main thread, where the list bound to them is.
                        await Device.InvokeOnMainThreadAsync(() => PasswordListRows.Clear());

                        // Data is refreshed before the row items are requested with an empty
                        // filter, so the rows reflect the refreshed data.
                        await this.DataService.GetData().ConfigureAwait(true);
                        passwordItems = await RowItemsService.GetPasswordRowItems(this.RowItemsCount, "").ConfigureAwait(true);
                        // Only whole rows are built. For example, with RowItemsCount 3 and 7
                        // items, rowCount is 7 / 3 = 2, and GetRange takes items 0–2 and then 3–5.
                        int rowCount = (passwordItems.Count / this.RowItemsCount);
                        for (int i = 0; i < rowCount; i++)
                        {
                            ListRow listRow = new ListRow();
                            foreach (var item in passwordItems.GetRange(i * this.RowItemsCount, this.RowItemsCount))
                            {
                                listRow.RowItems.Add(item);
                            }
                            // Each row is added on the main thread as soon as it is filled, so the
                            // list grows one row at a time.
                            await Device.InvokeOnMainThreadAsync(() => PasswordListRows.Add(listRow));
                        }
                        // IsBusy is cleared before the shared-password check is queued, so the
                        // queued check does not hold the busy flag.
                        IsBusy = false;
                        if (checkSharedPasswords)
                        {
                            // BeginInvokeOnMainThread does not wait, so the load finishes without
                            // waiting for the check, and errors from the check do not reach the
                            // catch below.
                            Device.BeginInvokeOnMainThread(async () =>
                                await SharingService.CheckAvailabilitySharedPasswords().ConfigureAwait(true));
                        }
                    }).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // A failure keeps any rows already added, reports the exception and shows its
                    // message.
                    ex.ReportToAnalytics();
                    this.DialogsService.ShowErrorToast(ex.Message);
                }
                finally
                {
                    // Clears IsBusy on every path, including exceptions thrown before the inner
                    // line that clears it.
                    IsBusy = false;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Builds rows the same way as the load but without refreshing DataService, resetting
        /// SearchRequest or running the shared-password check; the current SearchRequest filters
        /// the items.
        /// </summary>
        public async Task ExecuteSearchCommand()
        {
            if (this.RowItemsCount <= 0)
            {
                IsBusy = false;
                return;
            }

            if (IsBusy) return;
            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    List<RowItem> passwordItems = new List<RowItem>();

                    await Task.Run(async () =>
                    {
                        await Device.InvokeOnMainThreadAsync(() => PasswordListRows.Clear());

                        passwordItems = await RowItemsService.GetPasswordRowItems(this.RowItemsCount, this.SearchRequest).ConfigureAwait(true);
                        int rowCount = (passwordItems.Count / this.RowItemsCount);
                        for (int i = 0; i < rowCount; i++)
                        {
                            ListRow listRow = new ListRow();
                            foreach (var item in passwordItems.GetRange(i * this.RowItemsCount, this.RowItemsCount))
                            {
                                listRow.RowItems.Add(item);
                            }
                            await Device.InvokeOnMainThreadAsync(() => PasswordListRows.Add(listRow));
                        }
                        IsBusy = false;
                    }).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    ex.ReportToAnalytics();
                    this.DialogsService.ShowErrorToast(ex.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            }).ConfigureAwait(true);
        }


        #region Properties

        /// <summary>
        /// These private service properties raise PropertyChanged like the public ones; within this
        /// class they are set only in the constructor.
        /// </summary>
        private DataService DataService
        {
            get => dataService;
            set
            {
                if (Equals(dataService, value))
                {
                    return;
                }

                this.dataService = value;
                OnPropertyChanged();
            }
        }

        private TileItemsService TileItemsService
        {
            get => tileItemsService;
            set
            {
                if (Equals(tileItemsService, value))
                {
                    return;
                }

                this.tileItemsService = value;
                OnPropertyChanged();
            }
        }

        private RowItemsService RowItemsService
        {
            get => rowItemsService;
            set
            {
                if (Equals(rowItemsService, value))
                {
                    return;
                }

                this.rowItemsService = value;
                OnPropertyChanged();
            }
        }

        private DialogsService DialogsService
        {
            get => dialogsService;
            set
            {
                if (Equals(dialogsService, value))
                {
                    return;
                }

                this.dialogsService = value;
                OnPropertyChanged();
            }
        }

        private SharingService SharingService
        {
            get => sharingService;
            set
            {
                if (Equals(sharingService, value))
                {
                    return;
                }

                this.sharingService = value;
                OnPropertyChanged();
            }
        }

        public Command LoadItemsCommand
        {
            get => loadItemsCommand;
            set
            {
                if (Equals(loadItemsCommand, value))
                {
                    return;
                }

                this.loadItemsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A change here does not rebuild the rows by itself; a load or search has to run
        /// afterwards to regroup them.
        /// </summary>
        public int RowItemsCount
        {
            get => rowItemsCount;
            set
            {
                if (rowItemsCount == value)
                {
                    return;
                }

                this.rowItemsCount = value;
                OnPropertyChanged();
            }
        }

        public string SearchRequest
        {
            get => searchRequest;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and raises PropertyChanged.
                if (string.Equals(searchRequest, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.searchRequest = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
