/*
 * Backs the page for a single password: it holds one PasswordEntry and a page mode, exposes the
 * commands the page binds to, and turns taps into DataService calls, clipboard copies and
 * navigation. UpdateViewPage settles the mode by asking SharingService whether a non-Create entry
 * was shared. It then sets the inherited button visibility, title, warning and read-only flags for
 * that mode. Until it runs, the mode is the one given to the constructor and those flags are left
 * untouched. Save and delete wrap their DataService call in a loading dialog, report failures to
 * analytics and an error toast, and on success pop back to the root page.
 */
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using WelsaZa.Services;
using Splat;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    public class PasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// The entry shown or edited on the page; save, delete and both clipboard commands read its
        /// fields at the moment they run.
        /// </summary>
        private PasswordEntry passwordEntry;
        private Command saveCommand;
        private Command deleteCommand;
        private Command cancelCommand;
        private Command changePasswordVisibleCommand;
        private Command copyUsernameToClipboardCommand;
        private Command copyPasswordToClipboardCommand;
        /// <summary>
        /// Chooses which flags UpdateViewPage sets and which DataService call ExecuteSaveCommand
        /// makes; UpdateViewPage may replace it after a share lookup.
        /// </summary>
        private PasswordPageType passwordPageType;

        #region Properties

        public PasswordEntry PasswordEntry
        {
            get => passwordEntry;
            set
            {
                // PropertyChanged is raised only on a real change, so bound views are not
                // refreshed for a no-op assignment; every setter in this class follows the same
                // pattern.
                if (Equals(passwordEntry, value))
                {
                    return;
                }

                passwordEntry = value;
                OnPropertyChanged();
            }
        }

        public Command SaveCommand
        {
            get => saveCommand;
            set
            {
                if (Equals(saveCommand, value))
                {
                    return;
                }

                saveCommand = value;
                OnPropertyChanged();
            }
        }

        public Command DeleteCommand
        {
            get => deleteCommand;
            set
            {
                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;
                OnPropertyChanged();
            }
        }

        public Command ChangePasswordVisibleCommand
        {
            get => changePasswordVisibleCommand;
            set
            {
                if (Equals(changePasswordVisibleCommand, value))
                {
                    return;
                }

                changePasswordVisibleCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CopyUsernameToClipboardCommand
        {
            get => copyUsernameToClipboardCommand;
            set
            {
                if (Equals(copyUsernameToClipboardCommand, value))
                {
                    return;
                }

                copyUsernameToClipboardCommand = value;
                OnPropertyChanged();
            }
        }

        public Command CopyPasswordToClipboardCommand
        {
            get => copyPasswordToClipboardCommand;
            set
            {
                if (Equals(copyPasswordToClipboardCommand, value))
                {
                    return;
                }

                copyPasswordToClipboardCommand = value;
                OnPropertyChanged();
            }
        }

        public PasswordPageType PasswordPageType
        {
            get => passwordPageType;
            set
            {
                if (passwordPageType == value)
                {
                    return;
                }

                this.passwordPageType = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Services are fetched from Splat's Locator when the view model is built rather than
        /// passed in, so each is whatever instance was registered there.
        /// </summary>
        private DataService DataService { get; } = Locator.Current.GetService<DataService>();

        private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();

        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();

        public PasswordViewModel(PasswordEntry passwordEntry, PasswordPageType passwordPageType)
        {
            this.PasswordPageType = passwordPageType;
            this.PasswordEntry = passwordEntry;

            // Each async command wraps its Task in an async lambda; ConfigureAwait(true) resumes
            // on the captured context, so the dialogs and navigation that follow run back on that
            // thread.
            this.CancelCommand = new Command(async () => await ExecuteCancelCommand().ConfigureAwait(true));
            this.SaveCommand = new Command(async () => await ExecuteSaveCommand().ConfigureAwait(true));
            this.DeleteCommand = new Command(async () => await ExecuteDeleteCommand().ConfigureAwait(true));
            this.ChangePasswordVisibleCommand = new Command(ExecuteChangePasswordVisibleCommand);
            this.CopyUsernameToClipboardCommand = new Command(ExecuteCopyUsernameToClipboardCommand);
            this.CopyPasswordToClipboardCommand = new Command(ExecuteCopyPasswordToClipboardCommand);
        }

        public async Task UpdateViewPage()
        {
            // Stays null for Create; otherwise it holds the share record. The EditShare branch
            // below can read it safely only because EditShare is assigned exactly when the lookup
            // returned a record.
            SharingJournalEntry.ReceiverState sharedStatusBy = null;
            // Every mode other than Create, None included, is resolved here: no share record gives
            // Edit, and a record gives EditShare.
            if (PasswordPageType != PasswordPageType.Create)
            {
                sharedStatusBy = await SharingService.GetSharedStatusBy(this.PasswordEntry.Guid).ConfigureAwait(true);
                if (sharedStatusBy is null)
                {
                    PasswordPageType = PasswordPageType.Edit;
                }
                else
                {
                    PasswordPageType = PasswordPageType.EditShare;
                }
            }
            // The switch runs inside Task.Run and is awaited, so all flags for the mode are set by
            // the time UpdateViewPage returns.
            await Task.Run(() =>
            {
                switch (PasswordPageType)
                {
                    case PasswordPageType.Create:
                        IsVisibleCancelButton = true;
                        IsVisibleSaveButton = true;
                        IsPasswordVisible = true;
                        AllowSeePwd = true;
                        Title = AppResources.add_password;
                        IsReadOnly = false;
                        break;

                    case PasswordPageType.Edit:
                        IsVisibleDeleteButton = true;
                        IsVisibleSaveButton = true;
                        IsPasswordVisible = true;
                        AllowSeePwd = true;
                        Title = AppResources.edit_password;
                        IsReadOnly = false;
                        break;

                    // Shared entries are read-only and hide save and cancel. The banner names the
                    // sharer's email and the share time converted from a Unix timestamp. The
                    // password may be revealed only when the record's AllowSeePwd is non-zero.
                    case PasswordPageType.EditShare:
                        IsVisibleDeleteButton = true;
                        IsVisibleSaveButton = false;
                        IsVisibleCancelButton = false;
                        WarningMessage = string.Format(
                            CultureInfo.CurrentCulture,
                            AppResources.PasswordWasShared,
                            new User(sharedStatusBy.User).Email,
                            TimeConverter.UnixTimeStampToDateTime(sharedStatusBy.Time));
                        WarningMessageBannerVisible = true;
                        IsReadOnly = true;
                        AllowSeePwd = sharedStatusBy.AllowSeePwd != 0;
                        Title = AppResources.edit_password;
                        break;

                    case PasswordPageType.None:
                        Title = "Unknown password";
                        break;

                    default:
                        break;
                }
            }).ConfigureAwait(true);
        }

        public void ExecuteChangePasswordVisibleCommand()
        {
            this.IsPasswordVisible = !this.IsPasswordVisible;
        }

        /// <summary>
        /// Copies through the platform clipboard from DependencyService. If the copy throws, the
        /// exception only goes to analytics and no toast is shown.
        /// </summary>
        public void ExecuteCopyUsernameToClipboardCommand()
        {
            try
            {
                DependencyService.Get<IPlatform>().CopyToClipboard(this.PasswordEntry.Username);
                this.DialogsService.ShowSuccessToast(AppResources.username_copied_to_clipboard);
            }
            catch (Exception ex)
            {
                ex.ReportToAnalytics();
            }
        }

        /// <summary>
        /// Same flow as the username copy, using the password field and its own toast text.
        /// </summary>
        public void ExecuteCopyPasswordToClipboardCommand()
        {
            try
            {
                DependencyService.Get<IPlatform>().CopyToClipboard(this.PasswordEntry.Password);
                this.DialogsService.ShowSuccessToast(AppResources.password_copied_to_clipboard);
            }
            catch (Exception ex)
            {
                ex.ReportToAnalytics();
            }
        }

        public async Task ExecuteSaveCommand()
        {
            try
            {
                // All four fields must be non-empty. For example, an entry with a blank Url stops
                // here with an error toast before any loading dialog opens, so there is nothing to
                // hide.
                if (string.IsNullOrEmpty(this.PasswordEntry.Title) || string.IsNullOrEmpty(this.PasswordEntry.Url) ||
                    string.IsNullOrEmpty(this.PasswordEntry.Password) || string.IsNullOrEmpty(this.PasswordEntry.Username))
                {
                    this.DialogsService.ShowErrorToast(AppResources.error_username_url_password_must_be_completed);
                    return;
                }

                this.DialogsService.ShowLoadingDialog(AppResources.please_wait);
                // Create adds a new record and Edit updates the existing one. Other modes make no
                // DataService call but still continue to the success toast and navigation.
                switch (this.PasswordPageType)
                {
                    case PasswordPageType.Create:
                        await this.DataService.CreatePassword(this.PasswordEntry).ConfigureAwait(true);
                        break;

                    case PasswordPageType.Edit:
                        await this.DataService.UpdatePassword(this.PasswordEntry).ConfigureAwait(true);
                        break;

                    default:
                        break;
                }

                // The dialog is hidden before the toast and navigation. The catch block hides it
                // as well, so a step that throws does not leave it open.
                this.DialogsService.HideLoadingDialog();
                this.DialogsService.ShowSuccessToast(AppResources.successfully + ' ' + AppResources.saved);
                // Pops all the way to the root page, not one level, discarding every page pushed
                // above it.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
                this.DialogsService.ShowErrorToast(ex.Message);
            }
        }

        public async Task ExecuteDeleteCommand()
        {
            // Confirmation sits outside the try, so declining returns without any dialog; the
            // message ends with the entry's title in quotes.
            bool confirmed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                "Delete password",
                AppResources.confirm_to_delete_password + " \"" + this.PasswordEntry.Title + "\"",
                AppResources.yes,
                AppResources.no).ConfigureAwait(true);

            if (!confirmed) return;

            try
            {
                this.DialogsService.ShowLoadingDialog(AppResources.please_wait);

                // Unlike save, a successful delete shows no toast; it only hides the dialog and
                // navigates.
                await this.DataService.DeletePassword(this.PasswordEntry).ConfigureAwait(true);
                this.DialogsService.HideLoadingDialog();
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
                this.DialogsService.ShowErrorToast(ex.Message);
            }
        }

        public async Task ExecuteCancelCommand()
        {
            // Cancel saves nothing and only returns to the root page, leaving PasswordEntry as it
            // is.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
    }
}
