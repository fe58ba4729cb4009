namespace WelsaZa.ViewModels
{
    /// <summary>
    /// The new password that a page asks for, typed into a bound entry or generated, which the page
    /// reads when it goes on to use it.
    /// </summary>
    public class SecurePasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty rather than null, because RegisterPage trims it before anything may have
        /// been typed.
        /// </summary>
        private string password = string.Empty;

        public string Password
        {
            get => password;
            set
            {
                if (Equals(password, value)) return;
                password = value;
                OnPropertyChanged();
            }
        }
    }
}
