/*
 * Page code-behind whose constructor is empty, so it does no setup itself.
 */
using WelsaZa.Models;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class ItemsPage : ContentPage
    {
        public ItemsPage()
        {
        }
    }
}
