/*
 * Extends the date picker with border, underline colour and alignment settings, and lets a bound
 * DateTime? stand for an empty date. A fixed marker date, also set as the earliest selectable
 * date, counts as no date. A picked date other than the marker is copied into NullableDate, and
 * each NullableDate change runs UpdateDate. UpdateDate either copies the nullable value into Date
 * or swaps the display Format for a "..." placeholder. Each style setter skips equal values before
 * storing and raising a change notice.
 */
using System;
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// Format saved before the placeholder replaced it. It stays null until the first
        /// placeholder is shown and is never cleared, so later placeholders keep that first saved
        /// Format.
        /// </summary>
        private string _format = null;

        public static readonly BindableProperty ShowBordersProperty =
            BindableProperty.Create(
                nameof(ShowBorders),
                typeof(bool),
                typeof(DatePicker),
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

        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(
                nameof(UnderlineColor),
                typeof(Color),
                typeof(DatePicker),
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

        public static readonly BindableProperty TextAlignProperty =
            BindableProperty.Create(nameof(TextAlign),
                typeof(TextAlignment),
                typeof(DatePicker),
                TextAlignment.Center,
                BindingMode.TwoWay,
                null, null, null, null, null);

        public TextAlignment TextAlign
        {
            get => (TextAlignment) GetValue(TextAlignProperty);
            set
            {
                if (TextAlign == value)
                    return;
                SetValue(TextAlignProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Marker for no date: 1 January 1900 is both the minimum date and the value that
        /// UpdateDate and OnPropertyChanged treat as empty.
        /// </summary>
        private static DateTime defaultDateTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Binds two-way and is null by default. The change callback runs UpdateDate, so bound
        /// updates that skip the CLR setter still refresh the display.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create<CustomDatePicker, DateTime?>(p => p.NullableDate, null, BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) => ((CustomDatePicker) bindable).UpdateDate(), null, null, null);

        public DateTime? NullableDate
        {
            get => (DateTime?) GetValue(NullableDateProperty);
            set
            {
                if ((DateTime?) GetValue(NullableDateProperty) == value)
                    return;
                SetValue(NullableDateProperty, value);
                UpdateDate();
                OnPropertyChanged(nameof(NullableDate));
            }
        }

        public CustomDatePicker()
        {
            MinimumDate = defaultDateTime;
        }

        private void UpdateDate()
        {
            // When there is no value or Date still equals the marker, the field shows the "..."
            // placeholder and the Format it replaces is saved, once.
            if (NullableDate.HasValue && this.Date != defaultDateTime)
            {
                if (_format != null)
                {
                    this.Format = _format;
                }
                // Assigning Date raises OnPropertyChanged for Date, which writes the same value
                // back to NullableDate; the setter's equality check ends that round trip.
                Date = NullableDate.Value;
            }
            else
            {
                _format = _format ?? this.Format;
                this.Format = "...";
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every pick other than the marker is copied to NullableDate. For example, choosing 3
            // May 2020 sets NullableDate, whose callback runs UpdateDate and restores the saved
            // Format.
            if (propertyName == nameof(Date))
            {
                if (this.Date != defaultDateTime)
                {
                    NullableDate = Date;
                }
            }
        }
    }
}
