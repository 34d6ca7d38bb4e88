/*
 * Turns one RPSF table into a lookup from nuclide name to an RPSF. All rows are read first into
 * one list of thicknesses and one value list per column. After that, each column other than the
 * thickness column becomes its own RPSF, paired with a new array of the shared thicknesses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using RALRAREX.Application.Model.Basics;

namespace RALRAREX.Application.Serializers
{
    /// <summary>
    /// Reads an RPSF table: tab-separated, header "Dicke (cm)" followed by one column per nuclide
    /// name, one row per thickness in ascending order, numbers with a decimal comma (de-DE) like
    /// the material and nuclide tables.
    /// </summary>
    internal static class RPSFReader
    {
        public const string SPALTE_DICKE = "Dicke (cm)";

        public static Dictionary<string, RPSF> Read(string fileName)
        {
            var ci = new CultureInfo("de-DE");
            var dicken = new List<double>();
            var werte = new List<List<double>>();
            string[] nuklide;
            int colDicke;
            using (var reader = new CsvReader(fileName, '\t', false, false))
            {
                colDicke = reader.GetColumn(SPALTE_DICKE);
                // ColumnNames includes the thickness column, so werte gets an empty slot for it;
                // this keeps each list's index equal to its column index.
                nuklide = reader.ColumnNames;
                foreach (var _ in nuklide)
                {
                    werte.Add(new List<double>());
                }

                while (reader.MoveNext())
                {
                    // Thicknesses stay in cm as in the header, and the rows keep their file order;
                    // nothing here sorts them.
                    dicken.Add(reader.GetDouble(colDicke, ci));
                    for (int i = 0; i < nuklide.Length; i++)
                    {
                        if (i != colDicke)
                        {
                            werte[i].Add(reader.GetDouble(i, ci));
                        }
                    }
                }
            }
            // A file with only a header throws here instead of yielding RPSFs with empty arrays.
            if (dicken.Count == 0)
            {
                throw new Exception($"RPSF-Datei '{fileName}' enthält keine Zeilen.");
            }

            var result = new Dictionary<string, RPSF>();
            for (int i = 0; i < nuklide.Length; i++)
            {
                if (i != colDicke)
                {
                    // Indexer assignment: a nuclide name that appears twice in the header keeps
                    // its later column.
                    result[nuklide[i]] = new RPSF(dicken.ToArray(), werte[i].ToArray());
                }
            }
            return result;
        }
    }
}
