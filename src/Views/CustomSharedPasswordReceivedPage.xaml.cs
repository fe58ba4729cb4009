/*
 * Lists passwords shared with the user and loads them each time the page appears. Leaving the
 * page, by a back press or by disappearing, starts a background reload of the shared
 * PasswordsViewModel list. Failures there are reported to analytics and shown as an error toast
 * instead of propagating.
 */
using WelsaZa.Helpers;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Splat;

namespace WelsaZa.Views
{
    public partial class SharedPasswordsReceivedPage
    {
        private SharedPasswordsReceivedViewModel _viewModel;

        private PasswordsViewModel PasswordsViewModel { get; }
        private DialogsService DialogsService { get; }

        public SharedPasswordsReceivedPage()
        {
            PasswordsViewModel = Splat.Locator.Current.GetService<PasswordsViewModel>();
            DialogsService = Splat.Locator.Current.GetService<DialogsService>();

            BindingContext = ViewModel = new SharedPasswordsReceivedViewModel();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // IsBusy marks the page busy while the load command runs.
            IsBusy = true;
            await ViewModel.ExecuteLoadItemsCommand();
            IsBusy = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Started without awaiting, so the back press is not delayed by the reload.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    await PasswordsViewModel.ExecuteLoadItemsCommand(false);
                }
                catch (System.Exception exception)
                {
                    exception.ReportToAnalytics();
                    DialogsService.ShowErrorToast(exception.Message);
                }
            });
            // Returning false lets the default back navigation proceed after the reload is
            // started.
            return false;
        }

        protected override void OnDisappearing()
        {
            // Same reload as on a back press, covering any other way of leaving the page.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    await PasswordsViewModel.ExecuteLoadItemsCommand(false);
                }
                catch (System.Exception exception)
                {
                    exception.ReportToAnalytics();
                    DialogsService.ShowErrorToast(exception.Message);
                }
            });
        }

        private SharedPasswordsReceivedViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Skips the notification when the same instance is set again.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }
    }
}
