/*
 * Multi-binding converter that computes a logical OR: the result is true as soon as any bound
 * value is a boolean true, and false otherwise.
 */
using System;
using System.Windows.Data;

namespace RALRAREX.Application.UI.Converters
{
    class BooleanOrCombiner : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value is bool && ((bool)value))
                    return true;
            }

            // Non-bool entries such as null are skipped, and an empty array also ends here with
            // false.
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
