/*
 * Backs a page for creating, viewing or editing one payment card. It holds the card being edited,
 * fixed pick lists of months, expiry years and card types, and the current selection in each list.
 * The constructor takes the card and a page mode, fills the year list, picks the first selections
 * and wires the commands. Typing a number through CreditCardNumber re-guesses the card type from
 * its digit pattern. Saving builds a fresh card from the text fields plus the three selections,
 * keeps the old Guid and hands the card to DataService; deleting asks for confirmation first, and
 * both end by popping to the root page, as cancel does.
 */
using Acr.UserDialogs;
using WelsaZa.Exceptions;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using WelsaZa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Splat;
using System.Text.RegularExpressions;

namespace WelsaZa.ViewModels
{
    public class CreditCardViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed month list: Number, 1 to 12, is matched against the card's ExpireMonthInt in edit
        /// mode and becomes the expiry month on save, while Name is the localized label shown in
        /// the picker.
        /// </summary>
        List<Month> months = new List<Month>()
        {
            new Month()
            {
                Name = AppResources._month_January,
                Number = 1,
            },
            new Month()
            {
                Name = AppResources._month_February,
                Number = 2,
            },
            new Month()
            {
                Name = AppResources._month_March,
                Number = 3,
            },
            new Month()
            {
                Name = AppResources._month_April,
                Number = 4,
            },
            new Month()
            {
                Name = AppResources._month_May,
                Number = 5,
            },
            new Month()
            {
                Name = AppResources._month_June,
                Number = 6,
            },
            new Month()
            {
                Name = AppResources._month_July,
                Number = 7,
            },
            new Month()
            {
                Name = AppResources._month_August,
                Number = 8,
            },
            new Month()
            {
                Name = AppResources._month_September,
                Number = 9,
            },
            new Month()
            {
                Name = AppResources._month_October,
                Number = 10,
            },
            new Month()
            {
                Name = AppResources._month_November,
                Number = 11,
            },
            new Month()
            {
                Name = AppResources._month_December,
                Number = 12,
            },
        };

        public List<Month> Months
        {
            get => months;
            set
            {
                // Setters in this class compare with Equals and return early so bindings are
                // notified only on a real change; for a List<T> this is a reference comparison, so
                // a different list with the same items still notifies.
                if (Equals(Months, value))
                {
                    return;
                }
                months = value;
                 RaisePropertyChanged(nameof(Months));
            }
        }

        Month selectedMonth;
        public Month SelectedMonth
        {
            get => selectedMonth;
            set
            {
                if (Equals(selectedMonth, value))
                {
                    return;
                }
                selectedMonth = value;
                 RaisePropertyChanged(nameof(SelectedMonth));
            }
        }

        /// <summary>
        /// Starts empty; the constructor adds one Year per calendar year, so each index is an
        /// offset from 2010, and index 8 is 2018.
        /// </summary>
        List<Year> years = new List<Year>()
        {

        };

        public List<Year> Years
        {
            get => years;
            set
            {
                if (Equals(Years, value))
                {
                    return;
                }
                years = value;
                 RaisePropertyChanged(nameof(Years));
            }
        }

        Year selectedYear;

        public Year SelectedYear
        {
            get => selectedYear;
            set
            {
                if (Equals(selectedYear, value))
                {
                    return;
                }
                selectedYear = value;
                 RaisePropertyChanged(nameof(SelectedYear));
            }
        }

        /// <summary>
        /// Order matters: index 0, Other, is the fallback selection, and edit mode finds an entry
        /// by casting its CreditCardType to int and comparing it with the card's CardTypeInt.
        /// </summary>
        List<CardType> cardTypes = new List<CardType>()
        {
            new CardType()
            {
                Name = AppResources._card_type_Other,
                CreditCardType = CreditCardType.Other,
                Image = "wallet_0.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_Visa,
                CreditCardType = CreditCardType.Visa,
                Image = "wallet_1.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_MasterCard,
                CreditCardType = CreditCardType.MasterCard,
                Image = "wallet_2.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_AmericanExpress,
                CreditCardType = CreditCardType.AmericanExpress,
                Image = "wallet_3.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_Discover,
                CreditCardType = CreditCardType.Discover,
                Image = "wallet_4.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_Debit,
                CreditCardType = CreditCardType.Debit,
                Image = "wallet_5.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_Store,
                CreditCardType = CreditCardType.Store,
                Image = "wallet_6.png"
            },
            new CardType()
            {
                Name = AppResources._card_type_Credit,
                CreditCardType = CreditCardType.Credit,
                Image = "wallet_7.png"
            },
        };

        public List<CardType> CardTypes
        {
            get => cardTypes;
            set
            {
                if (Equals(CardTypes, value))
                {
                    return;
                }
                cardTypes = value;
                 RaisePropertyChanged(nameof(CardTypes));
            }
        }

        CardType selectedCardType;

        public CardType SelectedCardType
        {
            get => selectedCardType;
            set
            {
                if (Equals(selectedCardType, value))
                {
                    return;
                }
                selectedCardType = value;
                 RaisePropertyChanged(nameof(SelectedCardType));
            }
        }

        CreditCardEntry creditCardEntry;
        public CreditCardEntry CreditCardEntry
        {
            get => creditCardEntry;
            set
            {
                if (Equals(creditCardEntry, value))
                {
                    return;
                }
                creditCardEntry = value;
                 // The number is read through the entry, so replacing the entry also changes what
                 // CreditCardNumber returns, and bindings must hear about both.
                 RaisePropertyChanged(nameof(CreditCardNumber));
                 RaisePropertyChanged(nameof(CreditCardEntry));
            }
        }

        public string CreditCardNumber
        {
            // Reads straight from the current entry, so CreditCardEntry must be set before
            // anything reads this.
            get => CreditCardEntry.CardNumber;
            set
            {
                if (String.Equals(CreditCardNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                // Null is stored as an empty string, which also keeps null away from Regex.IsMatch
                // in ChangeCreditCardType, since that call throws ArgumentNullException on null
                // input.
                CreditCardEntry.CardNumber = value ?? string.Empty;
                // Every edit of the number re-derives SelectedCardType and replaces a type the
                // user chose by hand; for example, while "4123" is being typed the type is Other,
                // and it turns to Visa only when the sixteenth digit arrives.
                ChangeCreditCardType(CreditCardEntry.CardNumber);
                 RaisePropertyChanged(nameof(CreditCardNumber));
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
                 RaisePropertyChanged(nameof(SaveCommand));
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
                 RaisePropertyChanged(nameof(DeleteCommand));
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
                 RaisePropertyChanged(nameof(CancelCommand));
            }
        }

        Command changeCreditCardVisibleCommand;
        public Command ChangeCreditCardVisibleCommand
        {
            get => changeCreditCardVisibleCommand;
            set
            {
                if (Equals(changeCreditCardVisibleCommand, value))
                {
                    return;
                }
                changeCreditCardVisibleCommand = value;
                 RaisePropertyChanged(nameof(ChangeCreditCardVisibleCommand));
            }
        }

        Command copyCardNumberToClipboardCommand;
        public Command CopyCardNumberToClipboardCommand
        {
            get => copyCardNumberToClipboardCommand;
            set
            {
                if (Equals(copyCardNumberToClipboardCommand, value))
                {
                    return;
                }
                copyCardNumberToClipboardCommand = value;
                 RaisePropertyChanged(nameof(CopyCardNumberToClipboardCommand));
            }
        }

        Command changeSecureCodeVisibleCommand;
        public Command ChangeSecureCodeVisibleCommand
        {
            get => changeSecureCodeVisibleCommand;
            set
            {
                if (Equals(changeSecureCodeVisibleCommand, value))
                {
                    return;
                }
                changeSecureCodeVisibleCommand = value;
                 RaisePropertyChanged(nameof(ChangeSecureCodeVisibleCommand));
            }
        }

        /// <summary>
        /// Services are resolved from Splat's Locator once, when the view model is constructed.
        /// </summary>
        DataService DataService { get; } = Locator.Current.GetService<DataService>();
        WalletViewModel WalletViewModel { get; } = Locator.Current.GetService<WalletViewModel>();
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// The entry is used as given: the text fields edit it in place, while save builds a
        /// separate entry from its values.
        /// </summary>
        public CreditCardViewModel(CreditCardEntry creditCardEntry, CreditCardPageType creditCardPageType)
        {
            // Assigned first so number bindings have an entry to read; the CreditCardEntry setter
            // does not call ChangeCreditCardType, so the stored card type is not re-guessed here.
            CreditCardEntry = creditCardEntry;

            // Заполняем список годов для пикера
            for (int year = 2010; year < DateTime.Today.Year + 20; year++)
            {
                // Fills 2010 through the year 19 years from now, so a card's expiry can be picked.
                Years.Add(new Year()
                {
                    Name = string.Format("{0}", year),
                    Number = year,
                });
            }

            // Each mode chooses which buttons show and sets all three selections, because
            // ExecuteSaveCommand reads SelectedYear, SelectedMonth and SelectedCardType without
            // checking them.
            switch (creditCardPageType)
            {
                case CreditCardPageType.Create:
                    IsVisibleCancelButton = true;
                    IsVisibleSaveButton = true;
                    SelectedMonth = Months[0];
                    // The default year is index 8, which is 2018 because the list begins at 2010.
                    SelectedYear = Years[8];
                    SelectedCardType = CardTypes[0];
                    break;
                case CreditCardPageType.Edit:
                    IsVisibleDeleteButton = true;
                    IsVisibleSaveButton = true;

                    // Выбираем месяц
                    Month selectedMonth = Months.FirstOrDefault(p => p.Number == creditCardEntry.ExpireMonthInt);
                    // A stored month outside 1 to 12 finds no match and falls back to January.
                    if (selectedMonth != null)
                    {
                        SelectedMonth = selectedMonth;
                    }
                    else
                    {
                        SelectedMonth = Months[0];
                    }

                    // Выбираем год
                    Year selectedYear = Years.FirstOrDefault(p => p.Number == creditCardEntry.ExpireYearInt);
                    // A stored year outside the list, such as 2005 or one 20 or more years ahead,
                    // falls back to index 8, which is 2018.
                    if (selectedYear != null)
                    {
                        SelectedYear = selectedYear;
                    }
                    else
                    {
                        SelectedYear = Years[8];
                    }

                    // Выбираем тип карты
                    CardType selectedCardType = CardTypes.FirstOrDefault(p => (int)p.CreditCardType == creditCardEntry.CardTypeInt);
                    // An unknown CardTypeInt matches nothing, so the card shows as Other.
                    if (selectedCardType != null)
                    {
                        SelectedCardType = selectedCardType;
                    }
                    else
                    {
                        SelectedCardType = CardTypes[0];
                    }
                    break;
                case CreditCardPageType.None:

                    // This mode only sets a title and default selections; it makes no button
                    // visible here.
                    Title = "Unknown credit card";
                    SelectedMonth = Months[0];
                    SelectedYear = Years[8];
                    SelectedCardType = CardTypes[0];
                    break;
            }

            // Cancel goes to a static method because it only navigates and uses no state of this
            // instance.
            CancelCommand = new Command(async () => await ExecuteCancelCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            DeleteCommand = new Command(async () => await ExecuteDeleteCommand());
            ChangeCreditCardVisibleCommand = new Command(async () => await ExecuteChangeCreditCardVisibleCommand());
            CopyCardNumberToClipboardCommand = new Command(() => ExecuteCopyCardNumberToClipboardCommand());
            ChangeSecureCodeVisibleCommand = new Command(async () => await ExecuteChangeSecureCodeVisibleCommand());


            return;
        }

        public async Task ExecuteChangeSecureCodeVisibleCommand()
        {
            // Flips the flag on a thread-pool thread; ConfigureAwait(true) makes the await resume
            // on the captured context after the flip.
            await Task.Run(() =>
            {
                IsSecureCodeVisible = !IsSecureCodeVisible;
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Uses the same toggle pattern for the visibility of the card number.
        /// </summary>
        public async Task ExecuteChangeCreditCardVisibleCommand()
        {
            await Task.Run(() =>
            {
                IsCreditCardNumberVisible = !IsCreditCardNumberVisible;
            }).ConfigureAwait(true);
        }

        public void ExecuteCopyCardNumberToClipboardCommand()
        {
            try
            {
                // The clipboard is reached through the IPlatform implementation that
                // Xamarin.Forms' DependencyService returns, and the full number is copied whatever
                // IsCreditCardNumberVisible says.
                DependencyService.Get<IPlatform>().CopyToClipboard(CreditCardEntry.CardNumber);
                DialogsService.ShowSuccessToast(AppResources.copy_to_clipboard);
            }
            catch (Exception e)
            {
                // A failure is only reported to analytics; the user sees no toast.
                e.ReportToAnalytics();
            }
        }

        public async Task ExecuteSaveCommand()
        {

            // The loading dialog opens before any validation, so every exit below hides it before
            // showing a toast.
            DialogsService.ShowLoadingDialog(AppResources.please_wait);
            // These three reads rely on the constructor having set each selection.
            int expireYearInt = SelectedYear.Number;
            int expireMonthInt = SelectedMonth.Number;
            CreditCardType cardType = SelectedCardType.CreditCardType;

            CreditCardEntry creditCardEntry = null;

            try
            {
                // The card type passed to SetNumber is the current selection, not a new guess; a
                // CreditCardException from the builder carries an Error code, which is turned into
                // a message below.
                creditCardEntry = new CreditCardEntry.Builder()
                    .SetTitle(CreditCardEntry.Title)
                    .SetHolderName(CreditCardEntry.CardholderName)
                    .SetNumber(CreditCardEntry.CardNumber, cardType)
                    .SetSecureCode(CreditCardEntry.CardSecCode)
                    .SetExpire(expireMonthInt, expireYearInt)
                    .Card();
                // The Guid is copied so the rebuilt object has the same identity as the card being
                // edited.
                creditCardEntry.Guid = CreditCardEntry.Guid;

            }
            catch (CreditCardException e)
            {
                string error = string.Empty;
                // Each known error code maps to its own localized message; any other code falls to
                // a general invalid-card message.
                switch (e.Error)
                {
                    case CreditCardException.Errors.AllFieldsRequired:
                        error = AppResources.all_fields_required;
                        break;
                    case CreditCardException.Errors.InvalidCardholder:
                        error = AppResources._invalid_cardholder;
                        break;
                    case CreditCardException.Errors.InvalidCardNumber:
                        error = AppResources._invalid_card_number;
                        break;
                    case CreditCardException.Errors.InvalidSecCode:
                        error = AppResources._invalid_sec_sode;
                        break;
                    case CreditCardException.Errors.DuplicateTitle:
                        error = AppResources._title_already_exists;
                        break;
                    case CreditCardException.Errors.DuplicateNumber:
                        error = AppResources._card_number_already_exists;
                        break;
                    default:
                        error = AppResources._invalid_payment_card;
                        break;
                }

                DialogsService.HideLoadingDialog();
                DialogsService.ShowErrorToast(error);
                return;
            }
            catch (Exception e)
            {
                // Any other failure is reported to analytics and its raw message is shown.
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
                return;
            }

            // Reached only if the builder returned null without throwing; the dialog closes with
            // no message.
            if (creditCardEntry == null)
            {
                DialogsService.HideLoadingDialog();
                // Invalid
                return;
            }

            try
            {
                // Обновляем кредитку полностью
                await DataService.UpdateCreditCard(creditCardEntry).ConfigureAwait(true);

                // Завершение работы.
                DialogsService.HideLoadingDialog();
                DialogsService.ShowSuccessToast("Credit card update success");

                // Runs only after UpdateCreditCard succeeds; if it throws, the pop is skipped and
                // the user stays on this page with the error toast.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
                return;
            }

        }

        /// <summary>
        /// Nothing changes unless the user taps "Yes", since DisplayAlert resolves to true only for
        /// the accept button.
        /// </summary>
        public async Task ExecuteDeleteCommand()
        {
            // Подтверждение удаления
            if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete credit card", "Are you sure delete \"" + CreditCardEntry.Title + "\"", "Yes", "No").ConfigureAwait(true)) {
                return;
            }

            try
            {
                // Для пользователя
                DialogsService.ShowLoadingDialog(AppResources.please_wait);

                // Выполняем непосредственное удаление
                await DataService.DeleteCreditCard(CreditCardEntry).ConfigureAwait(true);

                // Уведомление об удалении
                DialogsService.ShowSuccessToast("Credit card delete success");

                // Для пользователя
                DialogsService.HideLoadingDialog();

                // The order is success toast, hide dialog, then pop to root; an exception at any
                // step hides the dialog, reports the exception and shows its message.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);

            }
            catch (Exception e)
            {
                DialogsService.HideLoadingDialog();
                e.ReportToAnalytics();
                DialogsService.ShowErrorToast(e.Message);
                return;
            }
        }

        /// <summary>
        /// Guesses the type from the digit pattern alone: 15 digits starting with 3 give American
        /// Express, and 16 digits starting with 4, 5 or 6 give Visa, MasterCard or Discover.
        /// Anything else, including numbers with spaces or dashes, gives Other.
        /// </summary>
        public void ChangeCreditCardType(string cardNumber)
        {
            // For example, a 3 followed by 14 digits matches here, while 16 digits starting with 3
            // match no pattern and end as Other.
            if (Regex.IsMatch(cardNumber, "^3\\d{14}$"))
            {
                // American Express
                SelectedCardType = CardTypes.First(p => p.CreditCardType == CreditCardType.AmericanExpress);
                return;
            }

            if (Regex.IsMatch(cardNumber, "^4\\d{15}$"))
            {
                // Visa Card
                SelectedCardType = CardTypes.First(p => p.CreditCardType == CreditCardType.Visa);
                return;
            }

            if (Regex.IsMatch(cardNumber, "^5\\d{15}$"))
            {
                // Master Card
                SelectedCardType = CardTypes.First(p => p.CreditCardType == CreditCardType.MasterCard);
                return;
            }

            if (Regex.IsMatch(cardNumber, "^6\\d{15}$"))
            {
                // Discover
                SelectedCardType = CardTypes.First(p => p.CreditCardType == CreditCardType.Discover);
                return;
            }

            // First() finds an entry only while CardTypes holds one of type Other; with no such
            // entry it throws InvalidOperationException.
            SelectedCardType = CardTypes.First(p => p.CreditCardType == CreditCardType.Other);
        }


        /// <summary>
        /// Leaves the page without saving; edits already made in place on the entry, such as a
        /// typed card number, remain in that object.
        /// </summary>
        public static async Task ExecuteCancelCommand()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
    }
}
