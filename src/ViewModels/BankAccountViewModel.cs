using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Splat;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// Backs the add/edit bank account page: holds the entry being edited, checks its fields and
    /// turns them into a new entry on save.
    /// </summary>
    public class BankAccountViewModel : BaseViewModel
    {
        BankAccountEntry bankAccountEntry;
        /// <summary>
        /// The page binds the entry's fields directly, so edits land in this entry until save
        /// copies them out.
        /// </summary>
        public BankAccountEntry BankAccountEntry
        {
            get => bankAccountEntry;
            set
            {
                if (Equals(bankAccountEntry, value))
                {
                    return;
                }
                bankAccountEntry = value;
                OnPropertyChanged();
            }
        }

        Command saveCommand;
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

        Command deleteCommand;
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

        Command cancelCommand;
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

        Command changePinVisibleCommand;
        public Command ChangePinVisibleCommand
        {
            get => changePinVisibleCommand;
            set
            {
                if (Equals(changePinVisibleCommand, value))
                {
                    return;
                }
                changePinVisibleCommand = value;
                OnPropertyChanged();
            }
        }

        DataService DataService { get; } = Locator.Current.GetService<DataService>();
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// The entry must be set first: the page binds its fields and save and delete read from it.
        /// </summary>
        public BankAccountViewModel(BankAccountEntry bankAccountEntry, BankAccountPageType bankAccountPageType)
        {
            BankAccountEntry = bankAccountEntry;

            // Any other page type makes no button visible, so the page can only be left by
            // navigating away.
            switch (bankAccountPageType)
            {
                case BankAccountPageType.Create:
                    IsVisibleCancelButton = true;
                    IsVisibleSaveButton = true;
                    Title = "New bank account";
                    break;
                case BankAccountPageType.Edit:
                    IsVisibleDeleteButton = true;
                    IsVisibleSaveButton = true;
                    Title = "Edit bank account";
                    break;
            }

            CancelCommand = new Command(async () => await ExecuteCancelCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            DeleteCommand = new Command(async () => await ExecuteDeleteCommand());
            ChangePinVisibleCommand = new Command(ExecuteChangePinVisibleCommand);
        }

        /// <summary>
        /// The PIN is shown or hidden through IsPasswordVisible.
        /// </summary>
        public void ExecuteChangePinVisibleCommand()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }

        /// <summary>
        /// Builds a fresh entry from the trimmed fields, then replaces the stored account by Guid;
        /// the edited entry itself is not saved directly.
        /// </summary>
        public async Task ExecuteSaveCommand()
        {
            // The loading dialog is shown before anything can fail, so every exit path below must
            // hide it.
            DialogsService.ShowLoadingDialog(AppResources.please_wait);

            string error = GetFieldsError(BankAccountEntry);
            if (error != null)
            {
                DialogsService.HideLoadingDialog();
                DialogsService.ShowErrorToast(error);
                return;
            }

            // Copies the Guid so the update targets the existing account; a new account keeps the
            // Guid it was created with.
            BankAccountEntry bankAccountEntry = new BankAccountEntry
            {
                Guid = BankAccountEntry.Guid,
                BankName = BankAccountEntry.BankName.Trim(),
                RoutingNumber = BankAccountEntry.RoutingNumber?.Trim(),
                AccountNumber = BankAccountEntry.AccountNumber.Trim(),
                PinNumber = BankAccountEntry.PinNumber?.Trim(),
                SwiftCode = BankAccountEntry.SwiftCode?.Trim(),
                IBAN = BankAccountEntry.IBAN?.Trim(),
                Cnt = BankAccountEntry.Cnt,
            };

            try
            {
                await DataService.UpdateBankAccount(bankAccountEntry).ConfigureAwait(true);

                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast("Bank account update success");

                // Returns to the root page only after the update finished, so the list there is
                // shown after the change.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
            }
        }

        /// <summary>
        /// Nothing is deleted or shown as loading unless the user confirms in the alert.
        /// </summary>
        public async Task ExecuteDeleteCommand()
        {
            if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete bank account", "Are you sure delete \"" + BankAccountEntry.BankName + "\"", AppResources.yes, AppResources.no).ConfigureAwait(true))
            {
                return;
            }

            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);

                await DataService.DeleteBankAccount(BankAccountEntry).ConfigureAwait(true);

                DialogsService.ShowSuccessToast("Bank account delete success");
                DialogsService.HideLoadingDialog();

                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
            }
        }

        /// <summary>
        /// The bank name and account number are required, the bank name being the title of the
        /// wallet tile; the other fields are free text. Returns null when the fields are fine.
        /// </summary>
        static string GetFieldsError(BankAccountEntry bankAccountEntry)
        {
            if (Validator.IsEmpty(bankAccountEntry.BankName, bankAccountEntry.AccountNumber))
            {
                return AppResources.all_fields_required;
            }

            return null;
        }

        public static async Task ExecuteCancelCommand()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
    }
}
