/*
 * Creates a DesignViewModel after the XAML loads and makes it the page's binding context. The
 * private ViewModel setter raises a property change only when a different instance is assigned.
 */
using WelsaZa.Controls;
using WelsaZa.Dev.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class DesignDevPage : ContentPage
    {
        private DesignViewModel viewModel;

        public DesignDevPage()
        {
            InitializeComponent();

            BindingContext = ViewModel = new DesignViewModel();
        }

        private DesignViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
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
