/*
 * Uses the view model passed in as the page's binding context, or builds one around a placeholder
 * card entry with page type None. Its event handler re-focuses the card type picker on the UI
 * thread.
 */
using WelsaZa.Controls;
using WelsaZa.Models.JsonObjects;
using WelsaZa.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class CreditCardPage : ContentPage
    {
        private CreditCardViewModel viewModel;

        /// <summary>
        /// The binding context is set before InitializeComponent, so XAML bindings resolve against
        /// the given view model as soon as they are created.
        /// </summary>
        public CreditCardPage(CreditCardViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            InitializeComponent();
        }

        public CreditCardPage()
        {
            InitializeComponent();

            var placeholderEntry = new CreditCardEntry() { Title = "Unknow credit card" };

            ViewModel = new CreditCardViewModel(placeholderEntry, CreditCardPageType.None);

            BindingContext = ViewModel;
        }

        /// <summary>
        /// Unfocusing first means a new focus request is issued even when the picker already has
        /// focus.
        /// </summary>
        private void OpenCardTypesPicker(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CreditCardTypesPicker.IsFocused)
                {
                    CreditCardTypesPicker.Unfocus();
                }

                CreditCardTypesPicker.Focus();
                return;
            });
        }

        /// <summary>
        /// Raises a property change only when a different instance is assigned.
        /// </summary>
        private CreditCardViewModel ViewModel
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
