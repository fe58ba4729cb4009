/*
 * Binds the page to the view model it is given, set as binding context before InitializeComponent
 * builds the views declared in XAML.
 */
using WelsaZa.ViewModels;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class BankAccountPage : ContentPage
    {
        private BankAccountViewModel viewModel;

        public BankAccountPage(BankAccountViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            InitializeComponent();
        }

        private BankAccountViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (Equals(viewModel, value))
                {
                    return;
                }

                viewModel = value;

                OnPropertyChanged();
            }
        }
    }
}
