/*
 * Drives a keypad screen that either creates a PIN (type it, save, type it again, confirm) or
 * unlocks the app with one. Digits come from buttons that are built in code each time the keypad
 * layout changes size, and they collect in PinCodeText, which holds up to five digits. On confirm,
 * the PIN is hashed, combined with a salt into key material, and used to encrypt the login and
 * master password as JSON into StorageService.PinCodeAuthData. On unlock, the same steps decrypt
 * that data: an empty result counts as a failed try, three failures clear the stored PIN data and
 * open the login page, and success logs in through AccountService. The page is its own binding
 * context, and every property setter raises PropertyChanged only when the value really changes.
 */
using System;
using System.Threading.Tasks;
using WelsaZa.ViewModels;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using WelsaZa.Exceptions;

namespace WelsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodePage
    {
        #region -- Command's --

        /// <summary>
        /// Created in the constructor and bound from XAML, like the other three commands. The
        /// setter compares by Equals, so assigning the same instance raises no change notification.
        /// </summary>
        public Command CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }
        private Command _cancelCommand;

        public Command UnlockCommand
        {
            get => _unlockCommand;
            set
            {
                if (Equals(_unlockCommand, value))
                {
                    return;
                }
                _unlockCommand = value;
                OnPropertyChanged();
            }
        }
        private Command _unlockCommand;

        public Command SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }
                _saveCommand = value;
                OnPropertyChanged();
            }
        }
        private Command _saveCommand;

        public Command ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                if (Equals(_confirmCommand, value))
                {
                    return;
                }
                _confirmCommand = value;
                OnPropertyChanged();
            }
        }
        private Command _confirmCommand;

        #endregion

        #region -- Public properties --

        /// <summary>
        /// The digits typed so far. OnDigitButtonClick appends to it and ExecuteCancelCommand trims
        /// it. It starts empty rather than null, so the Length and IsNullOrEmpty checks never meet
        /// a null string.
        /// </summary>
        public string PinCodeText
        {
            get => _pinCodeText;
            set
            {
                if (String.Equals(_pinCodeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pinCodeText = value;
                OnPropertyChanged();
            }
        }
        private string _pinCodeText = string.Empty;

        public string PinCodeTitle
        {
            get => _pinCodeTitle;
            set
            {
                if (String.Equals(_pinCodeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pinCodeTitle = value;
                OnPropertyChanged();
            }
        }
        private string _pinCodeTitle = string.Empty;

        /// <summary>
        /// Set once in the constructor. It decides whether the screen starts in create mode (Save
        /// button) or unlock mode (Unlock button).
        /// </summary>
        private PinCodePageType PinCodePageType
        {
            get => _pinCodePageType;
            set
            {
                if (_pinCodePageType == value)
                {
                    return;
                }
                _pinCodePageType = value;
                OnPropertyChanged();
            }
        }
        private PinCodePageType _pinCodePageType;

        /// <summary>
        /// At most one of the Unlock, Save and Confirm buttons is shown. Create mode starts with
        /// Save and swaps it for Confirm; unlock mode shows only Unlock.
        /// </summary>
        public bool UnlockButtonVisible
        {
            get => _unlockButtonVisible;
            set
            {
                if (_unlockButtonVisible == value)
                {
                    return;
                }

                _unlockButtonVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _unlockButtonVisible;

        public bool CancelButtonVisible
        {
            get => _cancelButtonVisible;
            set
            {
                if (_cancelButtonVisible == value)
                {
                    return;
                }

                _cancelButtonVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _cancelButtonVisible;

        public bool SaveButtonVisible
        {
            get => _saveButtonVisible;
            set
            {
                if (_saveButtonVisible == value)
                {
                    return;
                }
                _saveButtonVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _saveButtonVisible;



        public bool ConfirmButtonVisible
        {
            get => _confirmButtonVisible;
            set
            {
                if (_confirmButtonVisible == value)
                {
                    return;
                }
                _confirmButtonVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _confirmButtonVisible;

        /// <summary>
        /// The first entry, kept by ExecuteSaveCommand. ExecuteConfirmCommand compares the second
        /// entry against it ordinally.
        /// </summary>
        public string CreatedPinCodeText
        {
            get => _createdPinCodeText;
            set
            {
                if (String.Equals(_createdPinCodeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _createdPinCodeText = value;
                OnPropertyChanged();
            }
        }
        private string _createdPinCodeText = string.Empty;

        /// <summary>
        /// In create mode this comes from the constructor and is what gets encrypted. In unlock
        /// mode it is overwritten with the decrypted password, so the two-factor page can be opened
        /// with it.
        /// </summary>
        public string MasterPassword
        {
            get => _masterPassword;
            set
            {
                if (String.Equals(_masterPassword, value, StringComparison.Ordinal))
                {
                    return;
                }
                _masterPassword = value;
                OnPropertyChanged();
            }
        }
        private string _masterPassword = string.Empty;

        /// <summary>
        /// Filled only on a successful unlock decryption, before the server login, so the
        /// TwoFactorAuthException handler has credentials to pass on.
        /// </summary>
        public string Login
        {
            get => _login;
            set
            {
                if (String.Equals(_login, value, StringComparison.Ordinal))
                {
                    return;
                }
                _login = value;
                OnPropertyChanged();
            }
        }
        private string _login = string.Empty;

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (String.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pageTitle = value;
                OnPropertyChanged();
            }
        }
        private string _pageTitle = string.Empty;

        #endregion

        #region -- Private properties --

        /// <summary>
        /// Each service is resolved through Splat's Locator once per page instance. These
        /// initializers run before the constructor body.
        /// </summary>
        private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        private AccountService AccountService { get; } = Locator.Current.GetService<AccountService>();
        private CryptoService CryptoService { get; } = Locator.Current.GetService<CryptoService>();
        private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
        private StorageService StorageService { get; } = Locator.Current.GetService<StorageService>();

        #endregion

        #region -- Ctor --

        public PinCodePage(PinCodePageType pinCodePageType, string masterPassword = "")
        {
            // Must run first, because it creates pinCodePanelWrapLayout, which the SizeChanged
            // hookup at the end of the constructor uses. With BindingContext set to this, the XAML
            // bindings read the properties of the page itself.
            InitializeComponent();
            BindingContext = this;
            PageTitle = PlatformConstants.Title;
            // Command does not await its action, so each execution returns at the first await
            // inside the Execute method. Errors are handled inside those methods.
            CancelCommand = new Command(async () => await ExecuteCancelCommand());
            UnlockCommand = new Command(async () => await ExecuteUnlockCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            ConfirmCommand = new Command(async () => await ExecuteConfirmCommand());
            PinCodePageType = pinCodePageType;
            MasterPassword = masterPassword;
            // A page type other than Create or Unlock shows no action button and leaves
            // PinCodeTitle empty.
            switch (PinCodePageType)
            {
                case PinCodePageType.Create:
                    SaveButtonVisible = true;
                    PinCodeTitle = AppResources.create_edit_pin_code;
                    break;
                case PinCodePageType.Unlock:
                    UnlockButtonVisible = true;
                    PinCodeTitle = AppResources.enter_pincode_to_unlock;
                    break;
            }
            // The keypad exists only after the first size change. Every later resize clears the
            // buttons and builds them again at the new size.
            pinCodePanelWrapLayout.SizeChanged += onPinCodePanelWrapLayoutSizeChanged;
        }

        #endregion

        /// <summary>
        /// Removes the last typed digit, on the main thread as the digit taps are. Empty input is a
        /// no-op, and the cancel button hides once the last digit is gone.
        /// </summary>
        private async Task ExecuteCancelCommand()
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (string.IsNullOrEmpty(PinCodeText))
                {
                    return;
                }
                PinCodeText = PinCodeText.Substring(0, PinCodeText.Length - 1);
                if (string.IsNullOrEmpty(PinCodeText))
                {
                    CancelButtonVisible = false;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Validates, derives the key, decrypts the stored credentials and then logs in. The hash,
        /// salt and key material steps must stay identical to those in ExecuteConfirmCommand, or
        /// the stored data can never be decrypted.
        /// </summary>
        private async Task ExecuteUnlockCommand()
        {
            // This check runs before the loading dialog opens, so there is nothing to hide on this
            // early return.
            if (string.IsNullOrEmpty(PinCodeText))
            {
                DialogsService.ShowErrorToast(AppResources.error_pincode_to_short);
                return;
            }
            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                var inputPinCodeHash = CryptoService.GenerateHashPassword(PinCodeText);
                var salt = CryptoService.GetPinCodeSalt();
                var keyMaterial = CryptoService.CreateKeyMaterial(inputPinCodeHash, salt);
                // An empty decryption result is the only sign of a wrong PIN. A wrong key and
                // missing stored data are treated the same way.
                var pinCodeAuthData = CryptoService.DecryptIt(StorageService.PinCodeAuthData, keyMaterial);
                if (string.IsNullOrEmpty(pinCodeAuthData))
                {
                    // The failure count lives in StorageService, not on the page. It is reset to 0
                    // on lockout, after a new PIN is confirmed and when the PIN is right.
                    StorageService.PinCodeAttemp = StorageService.PinCodeAttemp + 1;
                    // Example: with the counter at 0, the first and second wrong PINs raise it to
                    // 1 and 2 and only show an error. The third raises it to 3 and triggers the
                    // lockout below.
                    if (StorageService.PinCodeAttemp >= 3)
                    {
                        // This path returns without reaching a catch block, so it hides the dialog
                        // itself before opening the login page modally.
                        DialogsService.HideLoadingDialog();
                        StorageService.PinCodeEnable = false;
                        StorageService.PinCodeAuthData = "";
                        StorageService.PinCodeAttemp = 0;
                        await Navigation.PushModalAsync(new LoginPage());
                        return;
                    }
                    else
                    {
                        // The input is cleared first. The throw then lands in the general catch,
                        // which hides the dialog, reports the error and shows the incorrect-PIN
                        // message.
                        PinCodeText = "";
                        throw new Exception(AppResources.error_incorrect_pincode);
                    }
                }
                var authInfo = new PinCodeData().PopulateFromJson(pinCodeAuthData);
                // The counter is reset as soon as decryption succeeds, before the server login, so
                // a later login failure does not count as a wrong PIN.
                StorageService.PinCodeAttemp = 0;
                Login = authInfo.Login;
                MasterPassword = authInfo.Password;
                await AccountService.Login(authInfo.Login, authInfo.Password);
                StorageService.UserEmail = authInfo.Login;
                // These messages are keyed by plain strings, and subscribers must use the same
                // keys and sender type to receive them.
                MessagingCenter.Send(Application.Current, "UpdateMasterPageLogin", SettingsService.Login);
                MessagingCenter.Send(Application.Current, "SelectMenuListItem", new MenuListItem
                {
                    Title = "Passwords",
                    TargetType = typeof(PasswordsPage),
                });
                DialogsService.HideLoadingDialog();
                // Pops the navigation stack of the application's main page, not the stack of this
                // page.
                await Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
                SettingsService.PasswordSortMode = "Alphabetically";
                SettingsService.IsRegisteredUser = true;
            }
            catch (NotAuthorizedException notAuthorized)
            {
                DialogsService.HideLoadingDialog();
                notAuthorized.ReportToAnalytics();
                DialogsService.ShowErrorToast(notAuthorized.Message);
            }
            catch (TwoFactorAuthException)
            {
                // A two-factor challenge is not shown as an error. The page opens the two-factor
                // page modally with the login and password just decrypted.
                DialogsService.HideLoadingDialog();
                await Navigation.PushModalAsync(new TwoFactorAuthPage(Login, MasterPassword)).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                DialogsService.HideLoadingDialog();
                exc.ReportToAnalytics();
                DialogsService.ShowErrorToast(exc.Message);
            }
        }

        /// <summary>
        /// First step of creating a PIN. It keeps the entry, clears the input and switches the
        /// screen to confirmation mode, on the main thread as the digit taps are.
        /// </summary>
        private async Task ExecuteSaveCommand()
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (string.IsNullOrEmpty(PinCodeText))
                {
                    DialogsService.ShowErrorToast(AppResources.error_pincode_to_short);
                    return;
                }
                CreatedPinCodeText = PinCodeText;
                PinCodeText = string.Empty;
                PinCodeTitle = AppResources.confirm_pincode;
                SaveButtonVisible = false;
                ConfirmButtonVisible = true;
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Second step of creating a PIN. It checks that both entries match, then stores the
        /// encrypted credentials and enables PIN unlock.
        /// </summary>
        private async Task ExecuteConfirmCommand()
        {
            if (string.IsNullOrEmpty(PinCodeText))
            {
                DialogsService.ShowErrorToast(AppResources.error_pincode_to_short);
                return;
            }

            // On a mismatch, neither CreatedPinCodeText nor PinCodeText is cleared. The user
            // deletes digits with the cancel button and types again.
            if (PinCodeText != CreatedPinCodeText)
            {
                DialogsService.ShowErrorToast(AppResources.error_incorrect_pincode);
                return;
            }
            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                var pinCodeHash = CryptoService.GenerateHashPassword(PinCodeText);
                var salt = CryptoService.GetPinCodeSalt();
                var keyMaterial = CryptoService.CreateKeyMaterial(pinCodeHash, salt);
                // The login comes from SettingsService, but the password comes from the master
                // password the page was constructed with.
                var pinCodeInfo = new PinCodeData
                {
                    Login = SettingsService.Login,
                    Password = MasterPassword
                };

                var pinCodeInfoJson = pinCodeInfo.ToJson();
                var encryptedPinCodeInfo = CryptoService.EncryptIt(pinCodeInfoJson, keyMaterial);
                StorageService.PinCodeAuthData = encryptedPinCodeInfo;
                StorageService.PinCodeEnable = true;
                DialogsService.HideLoadingDialog();
                // A new PIN starts with the full three tries allowed by the unlock check.
                StorageService.PinCodeAttemp = 0;
                // Returns to the previous page on this page's navigation stack.
                await Navigation.PopAsync();
            }
            catch (Exception exc)
            {
                exc.ReportToAnalytics();
                DialogsService.HideLoadingDialog();
                DialogsService.ShowErrorToast(exc.Message);
            }
        }

        /// <summary>
        /// Lays out the keypad anew with 1 to 9 first and 0 last, in wrap order. For a width of
        /// 400, each button is 100 by 100, has a corner radius of 50 (so it is round) and a font
        /// size of 50.
        /// </summary>
        private void onPinCodePanelWrapLayoutSizeChanged(object sender, EventArgs e)
        {
            // The width is read when the event fires. Clearing the children first keeps repeated
            // size changes from adding duplicate keypads.
            var width = pinCodePanelWrapLayout.Width;
            pinCodePanelWrapLayout.Children.Clear();
            for (var i = 1; i <= 9; i++)
            {
                // Size and corner radius come from the current width. The radius and font size
                // cast the width to int before dividing. Example: a width of 401 gives 100.25 by
                // 100.25 buttons, but a radius and font size of 401 / 8 = 50.
                var button = new Button
                {
                    WidthRequest = width / 4,
                    HeightRequest = width / 4,
                    CornerRadius = (int)width / 8,
                    BorderWidth = 3,
                    BorderColor = Color.FromHex("#6F6F6F"),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = (int)width / 8,
                    TextColor = Color.FromHex("#6F6F6F"),
                    FontAttributes = FontAttributes.Bold,
                    Text = $"{i}"
                };
                button.Clicked += OnDigitButtonClick;
                pinCodePanelWrapLayout.Children.Add(button);
            }

            // Zero is added last, so in wrap order it follows 9.
            var button0 = new Button
            {
                WidthRequest = width / 4,
                HeightRequest = width / 4,
                CornerRadius = (int)width / 8,
                BorderWidth = 3,
                BorderColor = Color.FromHex("#6F6F6F"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = (int)width / 8,
                TextColor = Color.FromHex("#6F6F6F"),
                FontAttributes = FontAttributes.Bold,
                Text = "0"
            };
            button0.Clicked += OnDigitButtonClick;
            pinCodePanelWrapLayout.Children.Add(button0);
        }

        /// <summary>
        /// Appends the tapped button's digit. A sender that is not a Button, or whose text does not
        /// parse as an integer, is ignored. Once five digits are entered, further taps do nothing.
        /// Example: "1234" becomes "12345" on the next tap and then stays the same. Any digit added
        /// makes the cancel button visible.
        /// </summary>
        private void OnDigitButtonClick(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null && int.TryParse(button.Text, out var number))
            {
                if (PinCodeText.Length < 5)
                {
                    PinCodeText += $"{number}";
                    CancelButtonVisible = true;
                }
            }
        }
    }
}
