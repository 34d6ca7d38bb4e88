/*
 * Turns a string of three or four space-separated numbers into a Color, using the fourth as alpha
 * and 1 otherwise. Numbers are parsed with the invariant culture, so "0.5 0.25 1" gives red 0.5,
 * green 0.25, blue 1 and alpha 1. Runs of spaces count as one separator.
 */
using System;
using System.Globalization;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Serializers
{
    public static class ColorParser
    {
        public static Color Parse(string farbeStr)
        {
            if (string.IsNullOrEmpty(farbeStr))
            {
                throw new ArgumentException("Parameter 'farbeStr' darf nicht null oder leer sein.");
            }

            // Farbanteile getrennt durch " ", optional gefolgt vom Alpha

            var values = farbeStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] valuesDouble;
            // Count errors and number errors are both caught here and rethrown as one exception
            // that names the whole input, with the original kept as inner exception.
            try
            {
                if (values.Length < 3)
                {
                    throw new Exception("Es müssen mindestens 3 Farbkomponenten angegeben sein.");
                }
                if (values.Length > 4)
                {
                    throw new Exception("Es dürfen nicht mehr als 4 Farbkomponenten angegeben sein.");
                }
                valuesDouble = Array.ConvertAll(values, s => double.Parse(s, CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                throw new Exception($"Farbe '{farbeStr}' kann nicht dekodiert werden: {e.Message}", e);
            }

            float a = 1.0f;
            if (valuesDouble.Length > 3)
            {
                a = (float)valuesDouble[3];
            }

            return new Color(
                (float)valuesDouble[0], (float)valuesDouble[1], (float)valuesDouble[2], a);
        }
    }
}
