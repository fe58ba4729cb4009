using System;
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    /// <summary>
    /// One tile of a tile row; carries the Guid of the item it shows so a tap can name it.
    /// </summary>
    public class ListRowItemContainer : StackLayout
    {
        public static readonly BindableProperty GuidProperty =
            BindableProperty.Create(nameof(Guid), typeof(Guid), typeof(ListRowItemContainer), Guid.Empty);

        public Guid Guid
        {
            get => (Guid)GetValue(GuidProperty);
            set => SetValue(GuidProperty, value);
        }
    }
}
