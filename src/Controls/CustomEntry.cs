/*
 * Adds bindable border, underline colour and spacing settings to the single-line entry. Each
 * wrapper property skips a value equal to the current one, stores it through SetValue and then
 * raises a change notice under its own name.
 */
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Borders are on unless a binding or setter turns them off.
        /// </summary>
        public static readonly BindableProperty ShowBordersProperty =
            BindableProperty.Create(
                nameof(ShowBorders),
                typeof(bool),
                typeof(Entry),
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
        /// The underline colour starts as the zero Color struct and binds two-way.
        /// </summary>
        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(
                nameof(UnderlineColor),
                typeof(Color),
                typeof(Entry),
                default(Color),
                BindingMode.TwoWay,
                null, null, null, null, null);
        
        /// <summary>
        /// Spacing defaults to -1 on all four sides of the Thickness. The setter compares whole
        /// Thickness values, so changing one side counts as a change.
        /// </summary>
        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(
                nameof(Spacing),
                typeof(Thickness),
                typeof(Entry),
                new Thickness(-1,-1,-1,-1),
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
        
        public Thickness Spacing
        {
            get => (Thickness) GetValue(SpacingProperty);
            set
            {
                if (Spacing == value)
                    return;
                SetValue(SpacingProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
