/*
 * Loads the page's XAML and sets no binding context of its own.
 */
using WelsaZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class NavigationBarTestPage : ContentPage
    {
        public NavigationBarTestPage()
        {
            InitializeComponent();
        }
    }
}
