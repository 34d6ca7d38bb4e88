/*
 * Reads a tab-separated nuclide table into Nuklid objects, one per data row. Columns are found by
 * header name, and numbers are parsed with German format.
 */
using System.Collections.Generic;
using System.Globalization;

using RALRAREX.Application.Model.Persistence;

namespace RALRAREX.Application.Serializers
{
    internal static class NuklidReader
    {
        public static List<Nuklid> Read(string fileName)
        {
            // German culture expects a decimal comma, so a cell written 1,5 reads as 1.5.
            var culture = new CultureInfo("de-DE");
            var result = new List<Nuklid>();
            using (var reader = new CsvReader(fileName, '\t', false, true))
            {
                var colNuklid = reader.GetColumn("Nuklid");
                var colH10 = reader.GetColumn("h10(mSv m2)/(h GBq)");
                var colT12Wert = reader.GetColumn("HWZwert");
                var colT12Einheit = reader.GetColumn("HWZeinheit");

                while (reader.MoveNext())
                {
                    // The half-life value and its unit are stored as read, without unit
                    // conversion. The dose-rate constant comes from the column whose header
                    // carries its unit.
                    var nuklid = new Nuklid()
                    {
                        Name = reader.GetString(colNuklid),
                        Aequivalentdosisleistungskonstante = reader.GetDouble(colH10, culture),
                        HalbwertszeitWert = reader.GetDouble(colT12Wert, culture),
                        HalbwertszeitEinheit = reader.GetString(colT12Einheit),
                    };
                    result.Add(nuklid);
                }
            }
            return result;
        }
    }
}
