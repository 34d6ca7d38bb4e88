/*
 * Converts a bool into one of two Visibility values: only a boxed true gives TrueValue, while
 * false, null and non-bool values all give FalseValue. ConvertBack returns true only for a
 * Visibility equal to TrueValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace RALRAREX.Application.UI.Converters;

internal class BoolToVisibilityConverter : IValueConverter
{
    public Visibility TrueValue { get; set; }

    public Visibility FalseValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value is bool && (bool)value) ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value is Visibility && (Visibility)value == TrueValue);
    }
}
