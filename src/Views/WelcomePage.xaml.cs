/*
 * Code-behind for the welcome page, which acts as its own binding context and exposes commands
 * that open the login or registration page modally. Each command and the logo path are held in
 * properties that ignore equal assignments and raise a change notice otherwise.
 */
using System;
using System.Threading.Tasks;
using WelsaZa.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class WelcomePage : ContentPage
    {
        private Command _loginCommand;
        private Command _debugCommand;
        private Command _createAccountCommand;

        public Command LoginCommand
        {
            get => _loginCommand;
            set
            {
                if (Equals(_loginCommand, value)) return; 
                _loginCommand = value;
                
                OnPropertyChanged();
            }
        }
        public Command DebugCommand
        {
            get => _debugCommand;
            set
            {
                if (Equals(_debugCommand, value)) return; 
                _debugCommand = value;
                
                OnPropertyChanged();
            }
        }
        public Command CreateAccountCommand
        {
            get => _createAccountCommand;
            set
            {
                if (Equals(_createAccountCommand, value)) return; 
                _createAccountCommand = value;
                
                OnPropertyChanged();
            }
        }
        public string LogoSource
        {
            get => _logoSource;
            set
            {
                // Ordinal comparison, so only an exact character match counts as unchanged.
                if (string.Equals(_logoSource, value, StringComparison.Ordinal)) return; 
                _logoSource = value;
                
                OnPropertyChanged();
            }
        }

        private string _logoSource = string.Empty;

        readonly DialogsService _dialogsService = Locator.Current.GetService<DialogsService>();
        
        public WelcomePage()
        {
            InitializeComponent();
            // Commands are created after InitializeComponent but before BindingContext is set, so
            // the bindings pick them up when the context is assigned.
            LoginCommand = new Command(async () => await ExecuteLoginCommand().ConfigureAwait(true));
            CreateAccountCommand = new Command(async () => await ExecuteCreateAccountCommand().ConfigureAwait(true));
            BindingContext = this;
            // Set after BindingContext, so the change notice updates the bound logo; the value
            // comes from PlatformConstants.
            LogoSource = PlatformConstants.LogoSource;
        }

        public async Task ExecuteLoginCommand()
        {
            await Navigation.PushModalAsync(new LoginPage()).ConfigureAwait(true);
        }

        public async Task ExecuteCreateAccountCommand()
        {
            await Navigation.PushModalAsync(new RegisterPage()).ConfigureAwait(true);
        }

        /// <summary>
        /// Returning false leaves the back press unhandled by the page, so the platform's default
        /// back behaviour runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
