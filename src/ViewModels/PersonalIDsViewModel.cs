/*
 * Keeps the personal ID entry that the page edits in place, along with one kind picked from a
 * fixed list of four. The constructor sets the title, the buttons shown and the picked kind from
 * the page mode and the kind it is given. Save passes the entry through BuildPersonalIDsEntry,
 * which either returns a new entry or null when required data is missing, then sends it to
 * DataService.UpdatePersonalIDs and pops to the root page. Delete asks for confirmation and then
 * removes the bound entry itself. On failure, both save and delete hide the loading dialog, report
 * the error to analytics and show its message as a toast.
 */
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Splat;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// Backs the add/edit personal ID page: holds the entry being edited and the kind of ID, whose
    /// group of fields the page shows, and turns that group into a new entry on save.
    /// </summary>
    public class PersonalIDsViewModel : BaseViewModel
    {
        /// <summary>
        /// One entry per kind of ID, each with the PersonalType code the wallet maps back to it.
        /// </summary>
        List<PersonalIDKind> idKinds = new List<PersonalIDKind>()
        {
            new PersonalIDKind()
            {
                // Kind drives the four visibility properties and the switch in
                // BuildPersonalIDsEntry, and PersonalType is the code written into the saved
                // entry. The two must stay paired, or a saved ID would come back as the wrong
                // kind.
                Name = "Driver's license",
                Kind = PersonalIDsPageType.DriverLicense,
                PersonalType = "tdl",
            },
            new PersonalIDKind()
            {
                Name = "Social security",
                Kind = PersonalIDsPageType.SocialSecurity,
                PersonalType = "tss",
            },
            new PersonalIDKind()
            {
                Name = "Passport",
                Kind = PersonalIDsPageType.Passport,
                PersonalType = "tp",
            },
            new PersonalIDKind()
            {
                Name = "Membership",
                Kind = PersonalIDsPageType.Membership,
                PersonalType = "tm",
            },
        };

        public List<PersonalIDKind> IDKinds
        {
            get => idKinds;
            set
            {
                // The list is compared by reference, so assigning a different list raises a change
                // even when its items are the same.
                if (Equals(idKinds, value))
                {
                    return;
                }
                idKinds = value;
                OnPropertyChanged();
            }
        }

        PersonalIDKind selectedIDKind;
        /// <summary>
        /// Null while the entry's kind is unknown; then no group of fields is shown and save
        /// refuses until a kind is picked. Each change also raises the four group visibilities.
        /// </summary>
        public PersonalIDKind SelectedIDKind
        {
            get => selectedIDKind;
            set
            {
                if (Equals(selectedIDKind, value))
                {
                    return;
                }
                selectedIDKind = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDriverLicenseVisible));
                OnPropertyChanged(nameof(IsSocialSecurityVisible));
                OnPropertyChanged(nameof(IsPassportVisible));
                OnPropertyChanged(nameof(IsMembershipVisible));
            }
        }

        /// <summary>
        /// With no kind picked, SelectedIDKind?.Kind is null, and null never equals an enum value,
        /// so all four of these properties are false and no group of fields is shown.
        /// </summary>
        public bool IsDriverLicenseVisible => SelectedIDKind?.Kind == PersonalIDsPageType.DriverLicense;

        public bool IsSocialSecurityVisible => SelectedIDKind?.Kind == PersonalIDsPageType.SocialSecurity;

        public bool IsPassportVisible => SelectedIDKind?.Kind == PersonalIDsPageType.Passport;

        public bool IsMembershipVisible => SelectedIDKind?.Kind == PersonalIDsPageType.Membership;

        PersonalIDsEntry personalIDsEntry;
        /// <summary>
        /// The page binds the entry's fields directly, so edits land in this entry until save
        /// copies them out.
        /// </summary>
        public PersonalIDsEntry PersonalIDsEntry
        {
            get => personalIDsEntry;
            set
            {
                if (Equals(personalIDsEntry, value))
                {
                    return;
                }
                personalIDsEntry = value;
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

        DataService DataService { get; } = Locator.Current.GetService<DataService>();
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// pageMode is one of None, Create and Edit, idKind one of the four kinds; any other idKind,
        /// None included, leaves the kind unpicked.
        /// </summary>
        public PersonalIDsViewModel(PersonalIDsEntry personalIDsEntry, PersonalIDsPageType pageMode, PersonalIDsPageType idKind)
        {
            PersonalIDsEntry = personalIDsEntry;

            // Create shows cancel and save, Edit shows delete and save, and None shows no button.
            // Any other value, such as a kind passed by mistake, matches no case, which leaves
            // both the title and the buttons as they were.
            switch (pageMode)
            {
                case PersonalIDsPageType.Create:
                    IsVisibleCancelButton = true;
                    IsVisibleSaveButton = true;
                    Title = "New personal ID";
                    break;
                case PersonalIDsPageType.Edit:
                    IsVisibleDeleteButton = true;
                    IsVisibleSaveButton = true;
                    Title = "Edit personal ID";
                    break;
                case PersonalIDsPageType.None:
                    Title = "Unknown personal ID";
                    break;
            }

            // FirstOrDefault returns null when no item has this Kind. For example, idKind None or
            // Create leaves SelectedIDKind null, and save then refuses.
            SelectedIDKind = IDKinds.FirstOrDefault(p => p.Kind == idKind);

            // Each async lambda becomes a fire-and-forget handler. Save and delete catch their own
            // exceptions inside, but cancel catches none.
            CancelCommand = new Command(async () => await ExecuteCancelCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            DeleteCommand = new Command(async () => await ExecuteDeleteCommand());
        }

        /// <summary>
        /// Builds a fresh entry holding the names and only the group of fields of the picked kind,
        /// then replaces the stored ID by Guid; fields of other kinds, left over from a change of
        /// kind, are not carried over.
        /// </summary>
        public async Task ExecuteSaveCommand()
        {
            // The loading dialog opens before validation, so the failed-validation branch below
            // must also hide it.
            DialogsService.ShowLoadingDialog(AppResources.please_wait);

            PersonalIDsEntry personalIDsEntry = BuildPersonalIDsEntry();
            if (personalIDsEntry == null)
            {
                DialogsService.HideLoadingDialog();
                DialogsService.ShowErrorToast(AppResources.all_fields_required);
                return;
            }

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the dialog calls and
                // navigation after each await run where they started.
                await DataService.UpdatePersonalIDs(personalIDsEntry).ConfigureAwait(true);

                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast("Personal ID update success");

                // PopToRootAsync goes back to the root page, not just to the previous page, so
                // every page pushed on the way here is closed as well.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
            }
        }

        public async Task ExecuteDeleteCommand()
        {
            // DisplayAlert returns true only for the yes button. If Title is null, the
            // concatenation shows empty quotes.
            if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete personal ID", "Are you sure delete \"" + PersonalIDsEntry.Title + "\"", AppResources.yes, AppResources.no).ConfigureAwait(true))
            {
                return;
            }

            try
            {
                // The loading dialog opens inside the try block, so an exception from the delete
                // still reaches the catch block, which hides it.
                DialogsService.ShowLoadingDialog(AppResources.please_wait);

                // The bound entry is deleted as it stands, with no rebuilt copy, so any unsaved
                // edits in it go along with the call.
                await DataService.DeletePersonalIDs(PersonalIDsEntry).ConfigureAwait(true);

                DialogsService.ShowSuccessToast("Personal ID delete success");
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
        /// A kind must be picked, and the first and last names, which make the wallet tile's
        /// title, and the number of that kind are required; otherwise returns null. Dates are
        /// copied as the pickers left them.
        /// </summary>
        PersonalIDsEntry BuildPersonalIDsEntry()
        {
            // The kind is checked before anything else because the switch below reads
            // SelectedIDKind.Kind and the initializer reads its PersonalType. The names are then
            // trimmed without a null check, so they must get past this check first.
            if (SelectedIDKind == null || Validator.IsEmpty(PersonalIDsEntry.PersonalFirstName, PersonalIDsEntry.PersonalLastName))
            {
                return null;
            }

            // Copies the Guid so the update targets the existing ID; a new ID keeps the Guid it
            // was created with.
            PersonalIDsEntry personalIDsEntry = new PersonalIDsEntry
            {
                Guid = PersonalIDsEntry.Guid,
                PersonalType = SelectedIDKind.PersonalType,
                PersonalFirstName = PersonalIDsEntry.PersonalFirstName.Trim(),
                PersonalLastName = PersonalIDsEntry.PersonalLastName.Trim(),
                Cnt = PersonalIDsEntry.Cnt,
            };

            // Only one case runs, so the new entry gets just the numbers and dates of the picked
            // kind. A kind outside these four adds no group and returns an entry with names only.
            switch (SelectedIDKind.Kind)
            {
                case PersonalIDsPageType.DriverLicense:
                    // The number is required and is trimmed directly. Optional text fields use
                    // ?.Trim instead, so a null field stays null rather than throwing. For
                    // example, " AB 12 " is saved as "AB 12".
                    if (Validator.IsEmpty(PersonalIDsEntry.DriverLicenseNumber))
                    {
                        return null;
                    }
                    personalIDsEntry.DriverLicenseNumber = PersonalIDsEntry.DriverLicenseNumber.Trim();
                    personalIDsEntry.DriverLicenseProvince = PersonalIDsEntry.DriverLicenseProvince?.Trim();
                    personalIDsEntry.DriverLicenseDateOfBirth = PersonalIDsEntry.DriverLicenseDateOfBirth;
                    personalIDsEntry.DriverLicenseIssuedDate = PersonalIDsEntry.DriverLicenseIssuedDate;
                    personalIDsEntry.DriverLicenseExpirationDate = PersonalIDsEntry.DriverLicenseExpirationDate;
                    break;
                case PersonalIDsPageType.SocialSecurity:
                    if (Validator.IsEmpty(PersonalIDsEntry.SocialSecurityNumber))
                    {
                        return null;
                    }
                    personalIDsEntry.SocialSecurityNumber = PersonalIDsEntry.SocialSecurityNumber.Trim();
                    personalIDsEntry.SocialSecurityCountry = PersonalIDsEntry.SocialSecurityCountry?.Trim();
                    // Notes are copied untrimmed, unlike the other text fields of the group, so
                    // their leading and trailing spaces are kept.
                    personalIDsEntry.SocialSecurityNotes = PersonalIDsEntry.SocialSecurityNotes;
                    break;
                case PersonalIDsPageType.Passport:
                    if (Validator.IsEmpty(PersonalIDsEntry.PassportNumber))
                    {
                        return null;
                    }
                    personalIDsEntry.PassportNumber = PersonalIDsEntry.PassportNumber.Trim();
                    personalIDsEntry.PassportNationality = PersonalIDsEntry.PassportNationality?.Trim();
                    personalIDsEntry.PassportDateOfBirth = PersonalIDsEntry.PassportDateOfBirth;
                    personalIDsEntry.PassportPlaceOfBirth = PersonalIDsEntry.PassportPlaceOfBirth?.Trim();
                    personalIDsEntry.PassportIssuedOn = PersonalIDsEntry.PassportIssuedOn;
                    personalIDsEntry.PassportExpiresOn = PersonalIDsEntry.PassportExpiresOn;
                    break;
                case PersonalIDsPageType.Membership:
                    // For membership only the number is required, and the title is optional like
                    // the other text fields.
                    if (Validator.IsEmpty(PersonalIDsEntry.MembershipNumber))
                    {
                        return null;
                    }
                    personalIDsEntry.MembershipTitle = PersonalIDsEntry.MembershipTitle?.Trim();
                    personalIDsEntry.MembershipNumber = PersonalIDsEntry.MembershipNumber.Trim();
                    personalIDsEntry.MembershipExpiresOn = PersonalIDsEntry.MembershipExpiresOn;
                    personalIDsEntry.MembershipNotes = PersonalIDsEntry.MembershipNotes;
                    break;
            }

            return personalIDsEntry;
        }

        /// <summary>
        /// Leaves without saving anything. It is static because it reads no state, and whatever was
        /// typed stays in the bound entry, which no save copies out.
        /// </summary>
        public static async Task ExecuteCancelCommand()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
    }
}
