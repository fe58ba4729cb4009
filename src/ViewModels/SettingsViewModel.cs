using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.Views;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// One choice of the auto-lock picker: the app locks after IntervalNumber minutes asleep.
    /// </summary>
    public class AutoLockInterval
    {
        public AutoLockInterval(int intervalNumber)
        {
            IntervalNumber = intervalNumber;
        }

        public int IntervalNumber { get; }
    }

    /// <summary>
    /// The switches and the auto-lock interval of the settings page, loaded from StorageService,
    /// and the master password check that turning PIN unlock on or off asks for. The page itself
    /// writes each switch and the interval back to StorageService from its handlers.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private bool screenshotsEnable;
        private bool emailRemembering;
        private bool oneClickLogin;
        private bool autoLock;
        private AutoLockInterval selectedInterval;
        private string autoLockLabelText = string.Empty;
        private string masterPassword = string.Empty;
        private bool cmpModalDialogVisible;

        /// <summary>
        /// Bound to the screenshots switch. The page stores it as StorageService.ScreenshotsEnable
        /// and passes that to IPlatform.SetScreenshotsEnable, so on means screenshots are allowed.
        /// </summary>
        public bool ScreenshotsEnable
        {
            get => screenshotsEnable;
            set
            {
                if (Equals(screenshotsEnable, value)) return;
                screenshotsEnable = value;
                OnPropertyChanged();
            }
        }

        public bool EmailRemembering
        {
            get => emailRemembering;
            set
            {
                if (Equals(emailRemembering, value)) return;
                emailRemembering = value;
                OnPropertyChanged();
            }
        }

        public bool OneClickLogin
        {
            get => oneClickLogin;
            set
            {
                if (Equals(oneClickLogin, value)) return;
                oneClickLogin = value;
                OnPropertyChanged();
            }
        }

        public bool AutoLock
        {
            get => autoLock;
            set
            {
                if (Equals(autoLock, value)) return;
                autoLock = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The choices of the auto-lock picker, in minutes.
        /// </summary>
        public List<AutoLockInterval> Intervals { get; }

        /// <summary>
        /// Null until UpdateSettingsPage first runs, so binding the page does not select an item
        /// and fire the picker handler, which needs a selected interval, before the page is shown.
        /// </summary>
        public AutoLockInterval SelectedInterval
        {
            get => selectedInterval;
            set
            {
                if (Equals(selectedInterval, value)) return;
                selectedInterval = value;
                OnPropertyChanged();
            }
        }

        public string AutoLockLabelText
        {
            get => autoLockLabelText;
            set
            {
                if (Equals(autoLockLabelText, value)) return;
                autoLockLabelText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// What is typed into the confirm master password dialog. The page clears it each time it
        /// opens the dialog.
        /// </summary>
        public string MasterPassword
        {
            get => masterPassword;
            set
            {
                if (Equals(masterPassword, value)) return;
                masterPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the confirm master password dialog, which the page opens whenever the PIN switch
        /// is toggled by the user.
        /// </summary>
        public bool CmpModalDialogVisible
        {
            get => cmpModalDialogVisible;
            set
            {
                if (Equals(cmpModalDialogVisible, value)) return;
                cmpModalDialogVisible = value;
                OnPropertyChanged();
            }
        }

        public Command ConfirmMasterPasswordCommand { get; }
        public Command CancelMasterPasswordCommand { get; }

        private SettingsPage Page { get; }

        private AccountService AccountService { get; } = Locator.Current.GetService<AccountService>();
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private StorageService StorageService { get; } = Locator.Current.GetService<StorageService>();

        /// <summary>
        /// Loads nothing yet: the page is still being built, and a value that changed a switch now
        /// would run its handler before the app has a main page. UpdateSettingsPage loads them
        /// when the page appears.
        /// </summary>
        public SettingsViewModel(SettingsPage page)
        {
            Page = page;
            Intervals = new List<AutoLockInterval>
            {
                new AutoLockInterval(1),
                new AutoLockInterval(5),
                new AutoLockInterval(10),
                new AutoLockInterval(15),
                new AutoLockInterval(30),
                new AutoLockInterval(60),
            };

            ConfirmMasterPasswordCommand = new Command(async () => await ExecuteConfirmMasterPasswordCommand());
            CancelMasterPasswordCommand = new Command(() => ExecuteCancelMasterPasswordCommand());
        }

        /// <summary>
        /// Copies the stored settings into the bound properties. Each value that differs from the
        /// shown one changes its switch or the picker, whose handler then writes the same value
        /// back (the one-click handler sees it stored and opens nothing); only the PIN switch is
        /// set with its handler detached, so that loading it opens no dialog.
        /// </summary>
        public void UpdateSettingsPage()
        {
            CmpModalDialogVisible = false;
            MasterPassword = string.Empty;

            ScreenshotsEnable = StorageService.ScreenshotsEnable;
            EmailRemembering = StorageService.EmailRemember;
            OneClickLogin = StorageService.OneClickLogin;
            AutoLock = StorageService.AutoLockEnable;

            // Only this page stores an interval, always one of the list; the stored default of 5
            // is in the list too. Anything else falls back to the first choice, which the picker
            // handler then stores.
            var interval = StorageService.AutoLockInterval;
            SelectedInterval = Intervals.FirstOrDefault(p => p.IntervalNumber == interval) ?? Intervals.First();
            AutoLockLabelText = string.Format(AppResources.every_n_minutes, SelectedInterval.IntervalNumber);

            SetUsePinCodeSwitch(StorageService.PinCodeEnable);
        }

        /// <summary>
        /// The switch already shows what the user asked for. With the right master password, on
        /// opens PinCodePage to create a PIN, which stores it and enables PIN unlock, and off
        /// removes the stored PIN. A wrong password, or a failed check, puts the switch back to the
        /// stored state.
        /// </summary>
        public async Task ExecuteConfirmMasterPasswordCommand()
        {
            var usePinCode = Page.PinCodeSwitch.IsToggled;

            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                var isMasterKey = await AccountService.CheckIsMasterKey(MasterPassword).ConfigureAwait(true);
                DialogsService.HideLoadingDialog();

                if (!isMasterKey)
                {
                    DialogsService.ShowErrorToast(AppResources.incorrect_password);
                    CloseMasterPasswordDialog();
                    return;
                }

                var confirmedPassword = MasterPassword;
                CmpModalDialogVisible = false;
                MasterPassword = string.Empty;

                if (usePinCode)
                {
                    // PinCodePage pops itself once the new PIN is confirmed; when the settings page
                    // appears again, UpdateSettingsPage shows whether a PIN was stored.
                    await Application.Current.MainPage.Navigation
                                     .PushAsync(new PinCodePage(PinCodePageType.Create, confirmedPassword))
                                     .ConfigureAwait(true);
                }
                else
                {
                    StorageService.PinCodeEnable = false;
                    StorageService.PinCodeAuthData = "";
                }
            }
            catch (Exception exception)
            {
                DialogsService.HideLoadingDialog();
                exception.ReportToAnalytics();
                DialogsService.ShowErrorToast(exception.Message);
                CloseMasterPasswordDialog();
            }
        }

        public void ExecuteCancelMasterPasswordCommand()
        {
            CloseMasterPasswordDialog();
        }

        /// <summary>
        /// Hides the dialog and undoes the user's toggle, since PIN unlock stays as stored.
        /// </summary>
        private void CloseMasterPasswordDialog()
        {
            CmpModalDialogVisible = false;
            MasterPassword = string.Empty;
            SetUsePinCodeSwitch(StorageService.PinCodeEnable);
        }

        /// <summary>
        /// Sets the PIN switch with the page's handler detached, so that only the user's toggles
        /// open the dialog, and attaches it again afterwards. Detaching first also keeps the
        /// handler from being attached twice.
        /// </summary>
        private void SetUsePinCodeSwitch(bool isToggled)
        {
            Page.DisableUsePinCodeSwitchToggled();
            Page.PinCodeSwitch.IsToggled = isToggled;
            Page.EnableUsePinCodeSwitchToggled();
        }
    }
}
