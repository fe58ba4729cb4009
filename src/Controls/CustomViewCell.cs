/*
 * Adds a bindable colour setting, SelectedBackgroundColor, to a list view cell, defaulting to
 * Color.Default.
 */
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class CustomViewCell : ViewCell
    {
        /// <summary>
        /// Unlike the control properties, this one binds one-way by default and is owned by
        /// CustomViewCell itself.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Color.Default,
                BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get => (Color) GetValue(SelectedBackgroundColorProperty);
            set
            {
                if (SelectedBackgroundColor == value)
                    return;
                SetValue(SelectedBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
