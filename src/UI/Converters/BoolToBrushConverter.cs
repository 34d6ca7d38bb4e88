/*
 * Converts a bool into one of three brushes set as properties: true gives TrueValue, false gives
 * FalseValue, and null or any non-bool gives NullValue. ConvertBack returns true only when it
 * receives the very brush object held in TrueValue, since Brush is compared by reference.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace RALRAREX.Application.UI.Converters;

internal class BoolToBrushConverter: IValueConverter
{
    public Brush TrueValue { get; set; }

    public Brush FalseValue { get; set; }

    public Brush NullValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool? b = value as bool?;
        if (b == null)
            return NullValue;

        return b.Value ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Brush brush = value as Brush;

        return (brush != null) && (brush == TrueValue);
    }
}
