/*
 * Converts a bool to its opposite in both binding directions; a null or non-bool value makes the
 * unboxing cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
