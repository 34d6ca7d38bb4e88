/*
 * Picks a brush for a dose-rate value from a table of thresholds and colours read from
 * App.SETTINGS. The constructor copies the settings into brushes once, so each converter instance
 * keeps the colours it started with. Convert returns the first brush whose threshold is above the
 * value, comparing all entries except the last, and otherwise returns the last one.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.UI.Converters;

internal class DosisleistungToColorConverter: IValueConverter
{
    /// <summary>
    /// Each pair is a threshold key and its brush, in the order given by DosisleistungsColors.
    /// </summary>
    private readonly System.Collections.Generic.KeyValuePair<double, SolidColorBrush>[] COLORS;

    public DosisleistungToColorConverter()
    {
        // Without settings the table stays empty, and Convert then gives no brush.
        if (App.SETTINGS == null)
        {
            COLORS = new System.Collections.Generic.KeyValuePair<double, SolidColorBrush>[0];
        }
        else
        {
            var source = App.SETTINGS.DosisleistungsColors;
            COLORS = new System.Collections.Generic.KeyValuePair<double, SolidColorBrush>[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                var kvp = source[i];
                COLORS[i] = new System.Collections.Generic.KeyValuePair<double, SolidColorBrush>(
                    kvp.Key,
                    new SolidColorBrush(kvp.Value.ToWindowsColor())
                );
            }
        }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-double values, null and an empty table all give null.
        if (value is double && COLORS.Length > 0)
        {
            var dosisleistung = (double)value;

            int maxIndex = COLORS.Length - 1;
            // The last key is never compared. For example, with keys 1, 10 and 100: 0.5 gives the
            // first brush, 5 gives the second, and both 50 and 500 give the third.
            for (int i = 0; i < maxIndex; i++)
            {
                if (dosisleistung < COLORS[i].Key)
                    return COLORS[i].Value;
            }

            return COLORS[maxIndex].Value;
        }

        // Null wenn value nicht double (oder null) ist oder keine Farben eingestellt sind
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Always returns 0.0, whatever brush is passed in.
        return 0.0;
    }
}
