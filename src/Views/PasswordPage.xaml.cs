/*
 * Page that shows one password entry through a PasswordViewModel, titling its navigation bar by
 * the view model's page type. The parameterless constructor builds a placeholder entry of type
 * None instead. Each time the page appears, the view model is refreshed under a loading dialog,
 * and failures are reported to analytics.
 */
using System;
using System.Threading.Tasks;
using Splat;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class PasswordPage : ContentPage
    {
        public PasswordPage(PasswordViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = viewModel;

            // Edit and EditShare share the edit_password title, and None gets a literal. A type
            // not listed leaves the title as the XAML sets it.
            switch (viewModel.PasswordPageType)
            {
                case PasswordPageType.Create:
                    NavigationBar.Title = AppResources.add_password;
                    break;
                case PasswordPageType.Edit:
                    NavigationBar.Title = AppResources.edit_password;
                    break;
                case PasswordPageType.EditShare:
                    NavigationBar.Title = AppResources.edit_password;
                    break;
                case PasswordPageType.None:
                    NavigationBar.Title = "Unknow";
                    break;
            }
        }

        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// Uses a placeholder entry with type None and skips the title switch, so the navigation
        /// bar keeps its XAML title.
        /// </summary>
        public PasswordPage()
        {
            InitializeComponent();

            var entry = new PasswordEntry { Title = "Unknow password" };
            ViewModel = new PasswordViewModel(entry, PasswordPageType.None);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// OnAppearing fires on every appearance, so UpdateViewPage runs again each time the user
        /// returns to this page. The finally hides the dialog on every path. Errors are reported to
        /// analytics without a message to the user.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                DialogsService.ShowLoadingDialog(AppResources.please_wait);
                await ViewModel.UpdateViewPage().ConfigureAwait(true);
                DialogsService.HideLoadingDialog();
            }
            catch (Exception ex)
            {
                DialogsService.HideLoadingDialog();
                ex.ReportToAnalytics();
            }
            finally
            {
                DialogsService.HideLoadingDialog();
            }
        }

        PasswordViewModel viewmodel;

        /// <summary>
        /// Raises PropertyChanged only when a different view model instance is assigned.
        /// </summary>
        PasswordViewModel ViewModel { get => viewmodel; set { if (Equals(viewmodel, value)) return; viewmodel = value; OnPropertyChanged(nameof(ViewModel)); } }
    }
}
