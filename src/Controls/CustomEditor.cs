/*
 * Adds two bindable style settings to the multi-line editor, a border switch and an underline
 * colour. Each has a setter that skips equal values before storing and raising a change notice.
 */
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Borders are on by default and the property binds two-way; the owner type given is
        /// Editor.
        /// </summary>
        public static readonly BindableProperty ShowBordersProperty =
            BindableProperty.Create(
                nameof(ShowBorders),
                typeof(bool),
                typeof(Editor),
                true,
                BindingMode.TwoWay,
                null, null, null, null, null);

        public bool ShowBorders
        {
            get => (bool) GetValue(ShowBordersProperty);
            // OnPropertyChanged without an argument uses the caller's name, so the notice is
            // raised for ShowBorders.
            set
            {
                if (ShowBorders == value)
                    return;
                SetValue(ShowBordersProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to the zero value of the Color struct.
        /// </summary>
        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(
                nameof(UnderlineColor),
                typeof(Color),
                typeof(Editor),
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
    }
}
