/*
 * Adds bindable border, underline colour and text alignment settings to the item picker, matching
 * the date picker's style settings but without its nullable-date handling. Each setter returns
 * early on an equal value, so no change notice is raised when nothing changes.
 */
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class CustomPicker : Picker
    {
        /// <summary>
        /// Borders default to on; all three properties here bind two-way.
        /// </summary>
        public static readonly BindableProperty ShowBordersProperty =
            BindableProperty.Create(
                nameof(ShowBorders),
                typeof(bool),
                typeof(Picker),
                true,
                BindingMode.TwoWay,
                null, null, null, null, null);

        public bool ShowBorders
        {
            get => (bool) GetValue(ShowBordersProperty);
            set
            {
                if (ShowBorders == value)
                    return;
                SetValue(ShowBordersProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The underline colour starts as the zero Color struct.
        /// </summary>
        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(
                nameof(UnderlineColor),
                typeof(Color),
                typeof(Picker),
                default(Color),
                BindingMode.TwoWay,
                null, null, null, null, null);

        public Color UnderlineColor
        {
            get => (Color) GetValue(UnderlineColorProperty);
            set
            {
                if (UnderlineColor == value)
                    return;
                SetValue(UnderlineColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text is centred unless TextAlign is set otherwise.
        /// </summary>
        public static readonly BindableProperty TextAlignProperty =
            BindableProperty.Create(nameof(TextAlign),
                typeof(TextAlignment),
                typeof(Picker),
                TextAlignment.Center,
                BindingMode.TwoWay,
                null, null, null, null, null);

        public TextAlignment TextAlign
        {
            get => (TextAlignment) GetValue(TextAlignProperty);
            set
            {
                // Comparing against the current value first keeps a repeated binding update from
                // raising a second notice.
                if (TextAlign == value)
                    return;
                SetValue(TextAlignProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
