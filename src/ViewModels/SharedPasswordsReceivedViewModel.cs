/*
 * Loads the passwords that other users have shared with the current user and shows one row per
 * sender, with the number of entries that sender shared. ExecuteLoadItemsCommand is guarded by
 * IsBusy. It refreshes DataService, stores the received entries in SharedPasswordEntries, groups
 * them by SenderEmail, orders the groups by email and fills Items on the main thread. Each
 * ItemViewModel keeps a reference to this parent, so its Show command can filter the parent's
 * current entries by sender and push a detail page. ExecuteCloseCommand reloads the located
 * PasswordsViewModel before popping to the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using WelsaZa.Views;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    public class SharedPasswordsReceivedViewModel : BaseViewModel
    {
        /// <summary>
        /// The list starts empty rather than null, so Show can filter it before the first load.
        /// </summary>
        private List<SharedPasswordEntry> _sharedPasswordEntries = new List<SharedPasswordEntry>();
        private Command _loadItemsCommand;

        public System.Collections.Generic.List<WelsaZa.Models.JsonObjects.SharedPasswordEntry> SharedPasswordEntries
        {
            get { return _sharedPasswordEntries; }
            set
            {
                // List does not override Equals, so this is reference equality and each newly
                // fetched list raises PropertyChanged.
                if (Equals(_sharedPasswordEntries, value))
                    return;
                _sharedPasswordEntries = value;
                OnPropertyChanged();
            }
        }

        public Command LoadItemsCommand
        {
            get { return _loadItemsCommand; }
            set
            {
                if (Equals(_loadItemsCommand, value))
                    return;
                _loadItemsCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CloseCommand { get; }

        private DataService DataService { get; } = Locator.Current.GetService<DataService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();
        private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();
        /// <summary>
        /// Holds one row per sender. It is cleared and filled only on the main thread.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items { get; } = new ObservableCollection<ItemViewModel>();

        public SharedPasswordsReceivedViewModel()
        {
            CloseCommand = new Command(async () => await ExecuteCloseCommand());
            LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
        }

        public async Task ExecuteLoadItemsCommand()
        {
            // A call made while a load is running returns at once and does no work.
            if (IsBusy)
                return;
            IsBusy = true;

            // The load runs on the thread pool; Items is cleared and filled on the main thread,
            // where the views bound to it are.
            await Task.Run(async () =>
                {
                    try
                    {
                        await Task.Run(async () =>
                            {
                                // The rows are cleared before the fetch, so old rows are gone
                                // while the request is in flight.
                                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                                await Device.InvokeOnMainThreadAsync(() => Items.Clear());
                                // The data refresh completes before the received entries are
                                // requested.
                                await DataService.GetData().ConfigureAwait(true);
                                SharedPasswordEntries = await SharingService.GetReceivedSharedPasswordEntries()
                                                                            .ConfigureAwait(true);

                                // Example: entries from a@x, b@y and a@x give two groups, a@x with
                                // Count 2 and then b@y with Count 1, ordered by email using the
                                // default string comparer.
                                var userPasswordSharings = SharedPasswordEntries.GroupBy(s => s.SenderEmail)
                                                                                 .Select(s => new UserPasswordSharing
                                                                                                  {
                                                                                                      Email = s.Key,
                                                                                                      Count = s.Count()
                                                                                                  })
                                                                                 .OrderBy(s => s.Email).ToList();

                                // The dialog closes once all data is in hand, before the rows are
                                // added.
                                DialogsService.HideLoadingDialog();

                                // ItemViewModels are built and added on the main thread, where the
                                // views bound to Items run.
                                await Device.InvokeOnMainThreadAsync(() =>
                                {
                                    foreach (var userPasswordSharing in userPasswordSharings)
                                    {
                                        Items.Add(new ItemViewModel(userPasswordSharing, this));
                                    }
                                });
                            }
                        ).ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        // A failure after the clear leaves Items empty. The dialog is hidden, the
                        // error is reported and its message is shown as a toast.
                        DialogsService.HideLoadingDialog();
                        ex.ReportToAnalytics();
                        DialogsService.ShowErrorToast(ex.Message);
                    }
                    finally
                    {
                        // Resetting IsBusy in finally means a failed load does not block later
                        // loads.
                        IsBusy = false;
                    }
                }
            ).ConfigureAwait(true);
        }

        public async Task ExecuteCloseCommand()
        {
            try
            {
                // The main password list is reloaded with false. A failure there is reported and
                // toasted but does not stop the navigation below.
                await PasswordsViewModel.ExecuteLoadItemsCommand(false).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ex.ReportToAnalytics();
                DialogsService.ShowErrorToast(ex.Message);
            }
            
            await Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
        /// <summary>
        /// One row per sender. Message formats the UserSharedPass resource with the sender email as
        /// argument 0 and the count as argument 1.
        /// </summary>
        public class ItemViewModel
        {
            private SharedPasswordsReceivedViewModel SharedPasswordsReceivedViewModel { get; }
            public string Message { get; }
            public System.Windows.Input.ICommand Show { get; }

            public ItemViewModel(UserPasswordSharing userPasswordSharing,
                                 SharedPasswordsReceivedViewModel sharedPasswordsReceivedViewModel)
            {
                SharedPasswordsReceivedViewModel = sharedPasswordsReceivedViewModel;
                Message = string.Format(AppResources.UserSharedPass,
                                        userPasswordSharing.Email,
                                        userPasswordSharing.Count);

                Show = new Command(async () =>
                    {
                        // Filters the parent's current SharedPasswordEntries at the time of the
                        // tap, not a copy taken when the row was built. The matches are ordered by
                        // SecondLevelDomainText and cast to PasswordEntry for the detail view
                        // model.
                        var items = SharedPasswordsReceivedViewModel.SharedPasswordEntries
                                                                    .Where(s => s.SenderEmail ==
                                                                                userPasswordSharing.Email)
                                                                    .OrderBy(s => s
                                                                    .SecondLevelDomainText).Cast<PasswordEntry>().ToList();
                        // If a reload has left no entries from this sender, the tap does nothing.
                        if (items.Count == 0)
                            return;

                        // The detail page takes this row's message as its title.
                        var detailsPage = new UserSharedPasswordsPage(new UserSharedPasswordsViewModel(items)
                            {
                                Title = Message
                            }
                        );

                        await Application.Current.MainPage.Navigation.PushAsync(detailsPage);
                    }
                );
            }
        }
    }
}
