/*
 * Converts a bool into one of three configurable strings: true gives TrueValue, false gives
 * FalseValue, and null or any non-bool gives NullValue. ConvertBack returns true only for a string
 * equal in content to TrueValue; null and any other text give false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RALRAREX.Application.UI.Converters;

internal class BoolToTextConverter : IValueConverter
{
    public string TrueValue { get; set; }

    public string FalseValue { get; set; }

    public string NullValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool? b = value as bool?;
        if (b == null)
            return NullValue;

        return b.Value ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string s = value as string;

        return (s != null) && (s == TrueValue);
    }
}
