/*
 * Page that lets a user confirm a password before an account is created; it binds to itself and
 * exposes commands, the passed-in email and password, and the typed confirmation. Creating checks
 * that the confirmation is not blank and equals the password. It then registers through the
 * locator-resolved account service and sets the registered flag. Finally it broadcasts the new
 * login and a Passwords menu selection, and pops the main navigation stack to its root. Cancel
 * only closes the modal, and the visibility command flips the masking of the password entry.
 */
using System;
using System.Threading.Tasks;
using Splat;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class PasswordConfirmPage : ContentPage
    {
        public PasswordConfirmPage(string email, string password)
        {
            // The page is its own binding source, so the property setters below raise
            // OnPropertyChanged and keep XAML bindings in step when the constructor assigns them.
            BindingContext = this;
            InitializeComponent();

            Email = email;
            Password = password;

            // ConfigureAwait(true) keeps continuations on the UI context, which the dialog,
            // messaging and navigation calls inside the command bodies touch.
            CreateAccountCommand = new Command(async () => await ExecuteCreateAccountCommand().ConfigureAwait(true));
            CancelCommand = new Command(async () => await ExecuteCancelCommand().ConfigureAwait(true));
            ChangePasswordVisibleCommand = new Command(ExecuteChangePasswordVisibleCommand);

            LogoSource = PlatformConstants.LogoSource;
        }

        /// <summary>
        /// Each setter returns early on an equal value, so assigning the same command or string
        /// raises no PropertyChanged.
        /// </summary>
        public Command ChangePasswordVisibleCommand { get => change_password_visible_command; set { if (Equals(change_password_visible_command, value)) return; change_password_visible_command = value; OnPropertyChanged(nameof(ChangePasswordVisibleCommand)); } }
        public Command CreateAccountCommand { get => create_account_command; set { if (Equals(create_account_command, value)) return; create_account_command = value; OnPropertyChanged(nameof(CreateAccountCommand)); } }
        public Command CancelCommand { get => cancel_command; set { if (Equals(cancel_command, value)) return; cancel_command = value; OnPropertyChanged(nameof(CancelCommand)); } }

        public string LogoSource { get => logo_source; set { if (string.Equals(logo_source, value, StringComparison.Ordinal)) return; logo_source = value; OnPropertyChanged(nameof(LogoSource)); } }
        public string Password { get => password; set { if (string.Equals(password, value, StringComparison.Ordinal)) return; password = value; OnPropertyChanged(nameof(Password)); } }
        public string Email { get => email; set { if (string.Equals(email, value, StringComparison.Ordinal)) return; email = value; OnPropertyChanged(nameof(Email)); } }
        public string PasswordConfirm { get => password_confirm; set { if (string.Equals(password_confirm, value, StringComparison.Ordinal)) return; password_confirm = value; OnPropertyChanged(nameof(PasswordConfirm)); } }

        AccountService AccountService { get; } = Locator.Current.GetService<AccountService>();
        SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        Command change_password_visible_command;
        Command create_account_command;
        Command cancel_command;

        string logo_source = string.Empty;
        string password = string.Empty;
        string email = string.Empty;
        string password_confirm = string.Empty;

        /// <summary>
        /// Flips IsPassword on the XAML element named PasswordEntry, switching between masked and
        /// plain text on each call.
        /// </summary>
        public void ExecuteChangePasswordVisibleCommand() => PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        public async Task ExecuteCreateAccountCommand()
        {
            // A blank or whitespace-only confirmation is rejected with a toast before the loading
            // dialog opens, so this path needs no hide.
            if (string.IsNullOrEmpty(PasswordConfirm.Trim()))
            {
                DialogsService.ShowErrorToast(AppResources.incorrect_password);
                return;
            }

            DialogsService.ShowLoadingDialog(AppResources.please_wait);
            try
            {
                // A mismatch is thrown rather than toasted directly so it shares the catch path
                // with registration failures: hide the dialog, report it, and toast its message.
                if(Password != PasswordConfirm)
                {
                    throw new Exception(AppResources.incorrect_password);
                }

                await AccountService.Register(Email, Password).ConfigureAwait(true);

                // The dialog is hidden here on success and in the catch on failure.
                DialogsService.HideLoadingDialog();
                SettingsService.IsRegisteredUser = true;
            }
            catch (Exception ex)
            {
                DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
                DialogsService.ShowErrorToast(ex.Message);
                // Returning skips the broadcasts and navigation that follow, so a failed attempt
                // leaves the user on this page.
                return;
            }

            // Runs only after registration succeeded and the flag was set. It sends the stored
            // login and a menu item targeting PasswordsPage through MessagingCenter with
            // Application.Current as sender.
            MessagingCenter.Send(Application.Current, "UpdateMasterPageLogin", SettingsService.Login);
            MessagingCenter.Send(Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Passwords", TargetType = typeof(PasswordsPage) });
            await Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
        }
        /// <summary>
        /// Cancel pops the modal stack of this page's Navigation, while success pops the main
        /// page's stack to root instead.
        /// </summary>
        public async Task ExecuteCancelCommand() => await Navigation.PopModalAsync().ConfigureAwait(true);

        /// <summary>
        /// Awaits an already completed task, so typing in the entry triggers no work here.
        /// </summary>
        async void OnPasswordEntryTextChanged(object sender, TextChangedEventArgs e)
            => await Task.CompletedTask.ConfigureAwait(true);
    }
}
