/*
 * Creates a TileViewModel and makes it the binding context before the XAML loads. The private
 * ViewModel setter raises a property change only when a different instance is assigned.
 */
using WelsaZa.Dev.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class TileViewDevPage : ContentPage
    {
        private TileViewModel viewModel;

        public TileViewDevPage()
        {
            BindingContext = ViewModel = new TileViewModel();

            InitializeComponent();
        }

        private TileViewModel ViewModel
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
