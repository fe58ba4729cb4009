/*
 * Shows the passwords shared with one user through a view model supplied by the caller, and
 * refreshes its items each time the page appears.
 */
using WelsaZa.ViewModels;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class UserSharedPasswordsPage
    {
        public UserSharedPasswordsPage(UserSharedPasswordsViewModel userSharedPasswordsViewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = userSharedPasswordsViewModel;
        }

        protected override async void OnAppearing()
        {
            // IsBusy stays true while the items update.
            IsBusy = true;
            await ViewModel.UpdateUserSharedPasswordsItems();
            IsBusy = false;
        }

        private UserSharedPasswordsViewModel ViewModel { get; }
    }
}
