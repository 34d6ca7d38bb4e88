/*
 * Reads a tab-separated material table into Material objects, one per data row. Columns are
 * located by header name, and density is parsed with German number format.
 */
using System.Collections.Generic;
using System.Globalization;

using RALRAREX.Application.Model.Persistence;

namespace RALRAREX.Application.Serializers
{
    public static class MaterialReader
    {
        public static List<Material> Read(string fileName)
        {
            // de-DE uses a comma as decimal separator, so a density written as 7,85 parses as
            // 7.85.
            var ci = new CultureInfo("de-DE");
            var result = new List<Material>();
            using (var reader = new CsvReader(fileName, '\t', false, false))
            {
                var colMaterial = reader.GetColumn("Material");
                var colDichte = reader.GetColumn("Dichte (g/cm3)");
                var colFile = reader.GetColumn("Datei");
                var colRef = reader.GetColumn("RefMaterial");
                var colColor = reader.GetColumn("Farbe (r g b a)");

                while (reader.MoveNext())
                {
                    var color = reader.GetString(colColor);

                    // Blank reference-material and RPSF-file cells become null rather than empty
                    // strings, while the color cell goes to ColorParser.Parse unchanged.
                    var refMaterial = reader.GetString(colRef);
                    var file = reader.GetString(colFile);

                    var material = new Material()
                    {
                        Name = reader.GetString(colMaterial),
                        Dichte = reader.GetDouble(colDichte, ci),
                        Farbe = ColorParser.Parse(color),
                        RefMaterial = string.IsNullOrWhiteSpace(refMaterial) ? null : refMaterial,
                        RPSFDatei = string.IsNullOrWhiteSpace(file) ? null : file,
                    };
                    result.Add(material);
                }
            }
            // Rows keep file order, and the list is empty if the file holds no data rows.
            return result;
        }
    }
}
