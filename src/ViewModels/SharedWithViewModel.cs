/*
 * Shows who one password is shared with and the state of each share, and lets the user add a
 * recipient or cancel a pending share. ExecuteLoadItemsCommand is guarded by IsBusy. It asks
 * SharingService for the share states for PasswordId, replaces Items on the main thread and opens
 * the share page by itself when there are none. ItemViewModel exposes each state's email and
 * status, with IsCancelable true only for Pending. Its CancelCommand calls CancelSharePassword
 * through the parent's services and then reloads the parent's list. Close pops to the root.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Services;
using WelsaZa.Views;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    public class SharedWithViewModel : BaseViewModel
    {
        private Command _addNewRecipientCommand;
        private Command _loadItemsCommand;
        private string _passwordTitle;
        private string _sectionTitle;

        public Command AddNewRecipientCommand
        {
            get { return _addNewRecipientCommand; }
            set
            {
                // Assigning the same command again raises no PropertyChanged.
                if (Equals(_addNewRecipientCommand, value))
                    return;
                _addNewRecipientCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CloseCommand { get; }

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

        public string PasswordTitle
        {
            get => _passwordTitle;
            set
            {
                // The comparison is ordinal, so a change in letter case alone raises
                // PropertyChanged.
                if (string.Equals(_passwordTitle, value, StringComparison.Ordinal))
                    return;
                _passwordTitle = value;
                OnPropertyChanged();
            }
        }

        public Guid PasswordId { get; }

        public string SectionTitle
        {
            get => _sectionTitle;
            set
            {
                if (string.Equals(_sectionTitle, value, StringComparison.Ordinal))
                    return;
                _sectionTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resolved from the Splat locator when the view model is constructed. Rows reach
        /// DialogsService and SharingService through their parent.
        /// </summary>
        private DataService DataService { get; } = Locator.Current.GetService<DataService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();
        private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();
        public ObservableCollection<ItemViewModel> Items { get; } = new ObservableCollection<ItemViewModel>();

        public SharedWithViewModel(string passwordTitle,
                                   Guid passwordId)
        {
            PasswordTitle = passwordTitle;
            // Example: a password titled Bank gets the title "Bank" in quotes, a space, then the
            // SharedWith resource text.
            Title = "\"" + passwordTitle + "\" " + AppResources.SharedWith;
            PasswordId = passwordId;

            AddNewRecipientCommand = new Command(async () => await ExecuteAddRecipientCommand());
            CloseCommand = new Command(async () => await ExecuteCloseCommand());

            LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
        }

        public async Task ExecuteAddRecipientCommand()
        {
            // The push is posted to the main thread and is not awaited, so the returned task can
            // complete before the page appears.
            await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // Opens the share page for the same title and id. Sharing from there
                            // pushes a fresh shared-with page.
                            Application.Current.MainPage.Navigation.PushAsync(new SharePasswordPage(PasswordTitle,
                                                                                                    PasswordId));
                        }
                    );
                }
            );
        }

        public async Task ExecuteCloseCommand()
        {
            await Application.Current.MainPage.Navigation.PopToRootAsync();
        }

        public async Task ExecuteLoadItemsCommand()
        {
            // A call made while a load is running returns at once. This includes the reload that
            // CancelCommand starts if a load is still active.
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(async () =>
                {
                    try
                    {
                        await Task.Run(async () =>
                            {
                                IsBusy = true;
                                // Items is changed on the main thread, where the list bound to it is.
                                await Device.InvokeOnMainThreadAsync(() => Items.Clear());
                                var emailsForPassword = (await SharingService.GetEmailsForSharedPassword(PasswordId));
                                // Select is deferred, so the rows are created only when they are
                                // enumerated inside the main-thread call below.
                                var items = emailsForPassword.Select(s => new ItemViewModel(this, s));
                                await Device.InvokeOnMainThreadAsync(() => items.ForEach(s => Items.Add(s)));

                                // This runs after Items is filled. A password with no recipients
                                // goes straight to the share page.
                                if (Items.Count == 0)
                                    await ExecuteAddRecipientCommand();

                                IsBusy = false;
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        // IsBusy is reset on the error path and again in finally, so a failed load
                        // cannot leave the guard set.
                        IsBusy = false;
                        DialogsService.HideLoadingDialog();
                        ex.ReportToAnalytics();
                        DialogsService.ShowErrorToast(ex.Message);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            );
        }

        public class ItemViewModel
        {
            /// <summary>
            /// Only a share in the Pending state counts as cancelable.
            /// </summary>
            public bool IsCancelable =>
                SharedPasswordState.State == Models.JsonObjects.ShareState.Pending;

            public string Email => SharedPasswordState.Email;
            /// <summary>
            /// Status is the string form of the state, produced by interpolation.
            /// </summary>
            public string Status => $"{SharedPasswordState.State}";
            public Command CancelCommand { get; }
            private SharedPasswordState SharedPasswordState { get; }

            /// <summary>
            /// The parent is passed in so the cancel command can use its private services and
            /// PasswordId, which a nested class is allowed to reach.
            /// </summary>
            internal ItemViewModel(SharedWithViewModel sharedWithViewModel,
                                   SharedPasswordState sharedPasswordState)
            {
                SharedPasswordState = sharedPasswordState;

                CancelCommand = new Command(async () =>
                    {
                        try
                        {
                            sharedWithViewModel.DialogsService.ShowLoadingDialog(AppResources.please_wait);

                            // Cancels the share for this row's email on the parent's password.
                            await sharedWithViewModel.SharingService
                                                     .CancelSharePassword(new User(Email),
                                                                          sharedWithViewModel.PasswordId);

                            sharedWithViewModel.DialogsService.HideLoadingDialog();

                            // The parent reloads afterwards, so Items reflects what the service
                            // reports once the cancel is done.
                            await sharedWithViewModel.ExecuteLoadItemsCommand();
                        }
                        catch (Exception ex)
                        {
                            sharedWithViewModel.DialogsService.HideLoadingDialog();
                            ex.ReportToAnalytics();
                            sharedWithViewModel.DialogsService.ShowErrorToast(ex.Message);
                        }
                        finally
                        {
                            // Runs on both paths, so the loading dialog does not remain on screen
                            // after a failure.
                            sharedWithViewModel.DialogsService.HideLoadingDialog();
                        }
                    }
                );
            }
        }
    }
}
