/*
 * Gives derived view models a shared set of bindable state, each value held in a private field and
 * announced through PropertyChanged only when a new value differs from the stored one, so bindings
 * are not refreshed for no change. Derived classes set these values from their constructors and
 * commands: BankAccountViewModel picks its button flags and Title by page type, and
 * DevelopmentViewModel guards a command with IsBusy and signs in with Email. Every setter reports
 * through OnPropertyChanged, which takes the property name from the caller.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, plus the busy flag, title and page states
    /// that the pages of several view models bind.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        /// <summary>
        /// Title starts as an empty string rather than null, so readers can use it without a null
        /// check; the other string fields start null.
        /// </summary>
        private string title = string.Empty;
        private bool isVisibleCancelButton;
        private bool isVisibleSaveButton;
        private bool isVisibleDeleteButton;
        private bool isPasswordVisible;
        private bool isSecureCodeVisible;
        private bool isCreditCardNumberVisible;
        private bool allowSeePwd;
        private bool isReadOnly;
        private string warningMessage;
        private bool warningMessageBannerVisible;
        private string email;
        private bool showPassword;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Assigning the same value does nothing and raises no event, which lets IsBusy
                // work as a re-entry guard: a command returns when it is already true, sets it
                // before awaiting and clears it in finally.
                if (Equals(isBusy, value)) return;
                isBusy = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (Equals(title, value)) return;
                title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three button flags all start false, and a view model turns on the ones its page mode
        /// needs; for example, a Create page shows Cancel and Save, and an Edit page shows Delete
        /// and Save.
        /// </summary>
        public bool IsVisibleCancelButton
        {
            get => isVisibleCancelButton;
            set
            {
                if (Equals(isVisibleCancelButton, value)) return;
                isVisibleCancelButton = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleSaveButton
        {
            get => isVisibleSaveButton;
            set
            {
                if (Equals(isVisibleSaveButton, value)) return;
                isVisibleSaveButton = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleDeleteButton
        {
            get => isVisibleDeleteButton;
            set
            {
                if (Equals(isVisibleDeleteButton, value)) return;
                isVisibleDeleteButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This flag is shared by pages with one hidden field; BankAccountViewModel flips it to
        /// show the PIN rather than keeping a flag of its own.
        /// </summary>
        public bool IsPasswordVisible
        {
            get => isPasswordVisible;
            set
            {
                if (Equals(isPasswordVisible, value)) return;
                isPasswordVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsSecureCodeVisible
        {
            get => isSecureCodeVisible;
            set
            {
                if (Equals(isSecureCodeVisible, value)) return;
                isSecureCodeVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsCreditCardNumberVisible
        {
            get => isCreditCardNumberVisible;
            set
            {
                if (Equals(isCreditCardNumberVisible, value)) return;
                isCreditCardNumberVisible = value;
                OnPropertyChanged();
            }
        }

        public bool AllowSeePwd
        {
            get => allowSeePwd;
            set
            {
                if (Equals(allowSeePwd, value)) return;
                allowSeePwd = value;
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                if (Equals(isReadOnly, value)) return;
                isReadOnly = value;
                OnPropertyChanged();
            }
        }

        public string WarningMessage
        {
            get => warningMessage;
            set
            {
                if (Equals(warningMessage, value)) return;
                warningMessage = value;
                OnPropertyChanged();
            }
        }

        public bool WarningMessageBannerVisible
        {
            get => warningMessageBannerVisible;
            set
            {
                if (Equals(warningMessageBannerVisible, value)) return;
                warningMessageBannerVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DevelopmentViewModel reads this as the address it signs in with and also puts it into
        /// its loading dialog text and success toast.
        /// </summary>
        public string Email
        {
            get => email;
            set
            {
                if (Equals(email, value)) return;
                email = value;
                OnPropertyChanged();
            }
        }

        public bool ShowPassword
        {
            get => showPassword;
            set
            {
                if (Equals(showPassword, value)) return;
                showPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each setter calls this with no argument and gets its own property name through
        /// CallerMemberName; the null-conditional invoke does nothing while no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The second name under which the view models raise a change; the same notification.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The name is passed on explicitly, so CallerMemberName does not replace it with this
            // method's own name.
            OnPropertyChanged(propertyName);
        }
    }
}
