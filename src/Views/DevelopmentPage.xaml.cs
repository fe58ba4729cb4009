/*
 * Makes a new DevelopmentViewModel the binding context before the XAML loads. It also exposes a
 * fixed list of three strings through Items on the page itself.
 */
using WelsaZa.Dev.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public partial class DevelopmentPage : ContentPage
    {
        /// <summary>
        /// The Items setter compares references. Assigning a different list raises a property
        /// change, but adding to this list in place does not.
        /// </summary>
        private List<string> items { get; set; } = new List<string>() {
            "1",
            "2",
            "3",
        };

        public List<string> Items
        {
            get { return items; }

            set
            {
                if (items == value)
                {
                    return;
                }

                items = value;

                OnPropertyChanged();
            }
        }

        private DevelopmentViewModel viewModel;

        public DevelopmentPage()
        {
            // The view model, not the page, is the binding context, so bindings that resolve
            // against it do not reach the page's Items.
            BindingContext = ViewModel = new DevelopmentViewModel();

            InitializeComponent();
        }

        private DevelopmentViewModel ViewModel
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
