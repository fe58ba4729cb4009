using WelsaZa.Helpers;
using WelsaZa.Models;
using WelsaZa.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// View model for the popular sites list that the add tile opens. Sites are grouped into
    /// ListRow objects of RowItemsCount items each, as in the password list.
    /// </summary>
    public class PopularSitesViewModel : BaseViewModel
    {
        private Command loadItemsCommand;
        private int rowItemsCount;
        private RowItemsService rowItemsService;
        private DialogsService dialogsService;
        private ObservableCollection<ListRow> popularSitesListRows = new ObservableCollection<ListRow>();

        public ObservableCollection<ListRow> PopularSitesListRows
        {
            get => popularSitesListRows;
            set
            {
                if (Equals(PopularSitesListRows, value))
                {
                    return;
                }

                this.popularSitesListRows = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Takes the same services as the other tile lists; the sites need only the row items and
        /// the dialogs.
        /// </summary>
        public PopularSitesViewModel(
            DataService dataService,
            TileItemsService tileItemsService,
            RowItemsService rowItemsService,
            DialogsService dialogsService)
        {
            this.RowItemsService = rowItemsService;
            this.DialogsService = dialogsService;
            this.LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand().ConfigureAwait(true));
        }

        public async Task ExecuteLoadItemsCommand()
        {
            // Until the tile view has reported its row width there is nothing to lay out, and the
            // division below would be by zero; IsBusy is reset so the view does not stay loading.
            if (this.RowItemsCount <= 0)
            {
                IsBusy = false;
                return;
            }

            // Re-entry guard: a second load while one is running returns at once instead of
            // clearing and appending to the same collection twice.
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                List<RowItem> popularSiteItems = new List<RowItem>();

                await Task.Run(async () =>
                {
                    // The rows change on the main thread, where the list bound to them is.
                    await Device.InvokeOnMainThreadAsync(() => PopularSitesListRows.Clear());

                    // The sites come from the list kept in storage, not from the user's data, so
                    // nothing is fetched first. The add tile comes first, and stubs pad the list
                    // to whole rows, so the integer division below leaves no site out.
                    popularSiteItems = await RowItemsService.GetPopularSiteRowItems(this.RowItemsCount).ConfigureAwait(true);
                    int rowCount = (popularSiteItems.Count / this.RowItemsCount);
                    for (int i = 0; i < rowCount; i++)
                    {
                        ListRow listRow = new ListRow();
                        foreach (var item in popularSiteItems.GetRange(i * this.RowItemsCount, this.RowItemsCount))
                        {
                            listRow.RowItems.Add(item);
                        }
                        await Device.InvokeOnMainThreadAsync(() => PopularSitesListRows.Add(listRow));
                    }
                }).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Failures are reported and shown as a toast rather than rethrown; finally resets
                // IsBusy on every path.
                ex.ReportToAnalytics();
                this.DialogsService.ShowErrorToast(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }


        #region Properties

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

        #endregion
    }
}
