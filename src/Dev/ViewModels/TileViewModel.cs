using WelsaZa.Models;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Dev.ViewModels
{
    /// <summary>
    /// View model of the tile view test page. The tiles are the popular sites, the one tile list
    /// that TileItemsService builds from stored data, with its "add new" tile first.
    /// </summary>
    public class TileViewModel : BaseViewModel
    {
        private bool isRefreshing;

        public ObservableCollection<TileItem> TileItems { get; } = new ObservableCollection<TileItem>();

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (Equals(isRefreshing, value)) return;
                isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public Command RefreshCommand { get; }

        /// <summary>
        /// Executed by the tile view with the Guid of the tapped tile.
        /// </summary>
        public Command<Guid> ItemTappedCommand { get; }

        private TileItemsService TileItemsService { get; } = Locator.Current.GetService<TileItemsService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// ctor. The tiles are loaded at once, so the page shows them when it opens.
        /// </summary>
        public TileViewModel()
        {
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand().ConfigureAwait(true));
            ItemTappedCommand = new Command<Guid>(ExecuteItemTappedCommand);
            RefreshCommand.Execute(null);
        }

        public async Task ExecuteRefreshCommand()
        {
            // Setting IsRefreshing makes the view's pull-to-refresh run this command again; the
            // guard returns at once for that second call.
            if (IsRefreshing)
                return;
            IsRefreshing = true;

            var tileItems = await TileItemsService.GetPopularSiteTileItems().ConfigureAwait(true);
            TileItems.Clear();
            foreach (var tileItem in tileItems)
            {
                TileItems.Add(tileItem);
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// Shows the title of the tapped tile, which is what this test page checks.
        /// </summary>
        private void ExecuteItemTappedCommand(Guid guid)
        {
            var tileItem = TileItemsService.GetTileItemByGuid(guid);
            if (tileItem == null)
                return;
            DialogsService.ShowSuccessToast(tileItem.Title);
        }
    }
}
