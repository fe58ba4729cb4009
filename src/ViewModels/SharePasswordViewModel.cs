/*
 * Collects a recipient email for one password and shares that password through SharingService,
 * then opens the list of recipients for it. The constructor fixes the password id and title (the
 * title also becomes the page title) and wires ShareCommand and CancelCommand to the two Execute
 * methods. ExecuteShareCommand first validates the email. It then shows a loading dialog around
 * the sharing call. A recipient who is not registered gets an alert naming the app, and any other
 * exception becomes an error toast. Cancel pops the navigation stack back to its root.
 */
using System;
using System.Threading.Tasks;
using WelsaZa.Exceptions;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Services;
using WelsaZa.Utils;
using WelsaZa.Views;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    public class SharePasswordViewModel : BaseViewModel
    {
        private Command _shareCommand;
        private string _passwordTitle;
        private string _sectionTitle;

        public Command ShareCommand
        {
            get { return _shareCommand; }
            set
            {
                // Assigning the same command again raises no PropertyChanged.
                if (Equals(_shareCommand, value))
                    return;
                _shareCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CancelCommand { get; }

        public string PasswordTitle
        {
            get => _passwordTitle;
            set
            {
                // The comparison is ordinal, so a title that differs only in letter case still
                // counts as a change and raises PropertyChanged.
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
        /// These services are resolved from the Splat locator once, when the view model is
        /// constructed.
        /// </summary>
        private DataService DataService { get; } = Locator.Current.GetService<DataService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();
        private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();

        public SharePasswordViewModel(string passwordTitle, Guid passwordId)
        {
            PasswordId = passwordId;
            PasswordTitle = passwordTitle;
            // Title is read back from the property after its setter has stored the value, so both
            // hold the same string.
            Title = PasswordTitle;

            // Command takes an Action, so each async lambda runs as async void.
            // ExecuteShareCommand catches its own exceptions so that none escape the command.
            ShareCommand = new Command(async () => await ExecuteShareCommand());
            CancelCommand = new Command(async () => await ExecuteCancelCommand());
        }

        public async Task ExecuteShareCommand()
        {
            try
            {
                // Email is not declared in this class, so it is inherited. A null, empty or
                // malformed address shows the invalid-email toast and returns before any loading
                // dialog opens. The finally block still runs on that path.
                if (string.IsNullOrEmpty(Email) ||
                    !EmailValidator.IsValidEmail(Email))
                {
                    DialogsService.ShowErrorToast(AppResources.invalid_email);
                    return;
                }

                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                // ShowPassword, also inherited, is passed through together with the recipient and
                // the password id.
                await SharingService.SharePassword(new User(Email),
                                                   PasswordId,
                                                   ShowPassword);
                DialogsService.HideLoadingDialog();
                // On success, the shared-with page for the same password is pushed, so the user
                // lands on its recipient list.
                await Application.Current.MainPage
                                 .Navigation.PushAsync(new SharedWithPage(PasswordTitle, PasswordId))
                                 .ConfigureAwait(true);
            }
            catch (UserNotRegisteredException ex)
            {
                // This case is caught before the general handler. In the alert text, the
                // {{App-Title}} placeholder is replaced with PlatformConstants.Title.
                DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
                await Application.Current.MainPage
                                 .DisplayAlert("",
                                               AppResources.UserNotRegistered.Replace("{{App-Title}}",
                                                                                      PlatformConstants.Title),
                                               "OK");
            }
            catch (Exception ex)
            {
                DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
                DialogsService.ShowErrorToast(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return for an invalid email.
                DialogsService.HideLoadingDialog();
            }
        }

        public async Task ExecuteCancelCommand()
        {
            // Pops to the root rather than one page back, so every page pushed above the root is
            // dropped.
            await Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
    }
}
