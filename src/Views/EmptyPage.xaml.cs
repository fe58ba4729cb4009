/*
 * Uses the page itself as its binding context, set before the XAML components load.
 */
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class EmptyPage : ContentPage
    {
        public EmptyPage()
        {
            BindingContext = this;

            InitializeComponent();
        }
    }
}
