/*
 * Shows who one password, given by title and id, is shared with; it reloads the list on each
 * appearance and sends back presses to the navigation root.
 */
using System;
using WelsaZa.ViewModels;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class SharedWithPage
    {
        public SharedWithPage(string passwordTitle, Guid passwordId)
        {
            BindingContext = ViewModel = new SharedWithViewModel(passwordTitle, passwordId);
            InitializeComponent();
            // Set after InitializeComponent, which creates the NavigationBar element.
            NavigationBar.Title = ViewModel.Title;
        }

        protected override async void OnAppearing()
        {
            IsBusy = true;
            await ViewModel.ExecuteLoadItemsCommand();
            IsBusy = false;
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage.Navigation.PopToRootAsync(true);
            // True suppresses the default pop, so only the pop to root runs.
            return true;
        }

        private SharedWithViewModel ViewModel { get; }
    }
}
