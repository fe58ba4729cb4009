/*
 * Binds a PersonalIDsViewModel to the page; the view model is either passed in by the caller or,
 * in the parameterless constructor, built around a placeholder entry.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelsaZa.ViewModels;
using WelsaZa.Helpers;

namespace WelsaZa.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalIDsPage : ContentPage
    {
        private PersonalIDsViewModel viewModel;

        /// <summary>
        /// Here the XAML is loaded before the BindingContext is set, so bindings resolve only once
        /// the view model is assigned.
        /// </summary>
        public PersonalIDsPage(PersonalIDsViewModel personalIDsViewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = personalIDsViewModel;
        }        

        public PersonalIDsPage()
        {
            InitializeComponent();

            var personalIDsEntry = new Models.JsonObjects.PersonalIDsEntry
            {
                PersonalFirstName = "Unknow",
                PersonalLastName = "Unknow",
            };

            // The default view model wraps the placeholder entry with PersonalIDsPageType.None and
            // PersonalIDsPageType.DriverLicense.
            ViewModel = new PersonalIDsViewModel(personalIDsEntry, PersonalIDsPageType.None, PersonalIDsPageType.DriverLicense);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// The setter raises PropertyChanged only when a different view model instance is assigned.
        /// </summary>
        private PersonalIDsViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }
    }
}
