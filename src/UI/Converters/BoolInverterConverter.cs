/*
 * WPF value converter that negates a bool in both directions, so a binding can show or write back
 * the opposite of a flag.
 */
using System;
using System.Windows.Data;

namespace RALRAREX.Application.UI.Converters
{
    class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            // Null or any non-bool input yields false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            return false;
        }
    }
}
