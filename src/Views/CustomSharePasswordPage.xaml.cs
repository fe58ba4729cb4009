/*
 * Page for sharing one password, identified by title and id; it resets the email and password
 * visibility each time it appears and sends back presses straight to the navigation root.
 */
using System;
using WelsaZa.ViewModels;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class SharePasswordPage
    {
        public SharePasswordPage(string passwordTitle, Guid passwordId)
        {
            BindingContext = ViewModel = new SharePasswordViewModel(passwordTitle, passwordId);
            InitializeComponent();
            NavigationBar.Title = ViewModel.Title;
        }

        protected override void OnAppearing()
        {
            ViewModel.Email = string.Empty;
            ViewModel.ShowPassword = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default single-page pop, so only the pop to root happens.
            Application.Current.MainPage.Navigation.PopToRootAsync(true);
            return true;
        }

        private SharePasswordViewModel ViewModel { get; }
    }
}
