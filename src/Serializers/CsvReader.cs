/*
 * Reads a delimited text file row by row, taking the first line as column names, or the second
 * line when the first is skipped. The constructor reads the header and also the first data row.
 * MoveNext then advances while always holding one row ahead, so IsEmpty and the end of data are
 * known without another read. Callers get column indices from GetColumn or TryGetColumn.
 * TryGetColumn hands out negative indices for missing columns, and GetString resolves these to
 * fixed default values. Each line is split at every occurrence of the separator character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RALRAREX.Application.Serializers
{
    public class CsvReader : IDisposable
    {
        private readonly StreamReader mReader;
        private readonly string mFileName;
        /// <summary>
        /// When true, rows may have a different number of fields than the header, and indices past
        /// the end of a short row read as null.
        /// </summary>
        private readonly bool mDynamicColumnCount;
        private readonly char mSeparator;
        private string[] mCurrent;
        /// <summary>
        /// The next raw line, read ahead of MoveNext; null marks the end of data or a field-count
        /// error.
        /// </summary>
        private string mNextDataRow;
        /// <summary>
        /// Defaults for columns missing from the file, in the order TryGetColumn registered them;
        /// the list is created on first need.
        /// </summary>
        private List<string> mColumnDefaultValues;

        public CsvReader(string fileName, char separator, bool skipFirstRow = false, bool dynamicColumnCount = false)
        {
            mFileName = fileName;
            mReader = new StreamReader(fileName, Encoding.UTF8);
            mSeparator = separator;
            mDynamicColumnCount = dynamicColumnCount;

            ReadHeader(skipFirstRow);
        }

        /// <summary>
        /// Compares names case-insensitively with the invariant culture. With duplicate header
        /// names the first one wins, and -1 means not found.
        /// </summary>
        private int FindColumnIndex(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            for (int i = 0; i < ColumnNames.Length; i++)
            {
                if (columnName.Equals(ColumnNames[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private void ReadHeader(bool skipFirstRow)
        {
            IsEmpty = true;
            ColumnNames = new string[0];

            var line = mReader.ReadLine();
            if (line == null)
            {
                return;
            }

            // CurrentLineNo counts physical lines, so the header gets number 1, or 2 when a first
            // row is skipped, and data rows continue from there.
            CurrentLineNo++;

            if (skipFirstRow)
            {
                line = mReader.ReadLine();
                if (line == null)
                {
                    return;
                }
                CurrentLineNo++;
            }

            ColumnNames = line.Split(new char[] { mSeparator });
            // Preload first data line
            mNextDataRow = mReader.ReadLine();
            // A file with a header but no data row counts as empty, as does a file with no header
            // at all.
            IsEmpty = mNextDataRow == null;
        }

        public void Dispose()
        {
            mReader.Dispose();
        }

        public bool IsEmpty { get; private set; }
        public string[] ColumnNames { get; private set; }

        /// <summary>
        /// Returns the column index for the given column name. If the column does not exist, it is not added, instead it's a input field
        /// that is no part of the actual imported data.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="defaultValue">For a non-existent column, the given default value will be applied to all subsequent data lines.</param>
        /// <returns>Column index</returns>
        public int TryGetColumn(string columnName, string defaultValue)
        {
            int index = FindColumnIndex(columnName);
            if (index >= 0)
            {
                return index;
            }
            if (mColumnDefaultValues == null)
            {
                mColumnDefaultValues = new List<string>();
            }
            mColumnDefaultValues.Add(defaultValue);
            // The first missing column gets -1, the second -2 and so on, and GetString maps index
            // -n back to entry n-1. Every call adds a new entry, even for a name already asked
            // for.
            return -mColumnDefaultValues.Count;
        }

        public int GetColumn(string columnName)
        {
            int ix = FindColumnIndex(columnName);
            if (ix >= 0)
            {
                return ix;
            }

            throw new Exception($"Keine Spalte '{columnName}' vorhanden in Datei '{mFileName}'.");
        }

        public bool MoveNext()
        {
            if (mNextDataRow == null)
            {
                return false;
            }

            CurrentLineNo++;
            mCurrent = mNextDataRow.Split(new char[] { mSeparator });
            if (!mDynamicColumnCount && mCurrent.Length != ColumnNames.Length)
            {
                // Clearing the look-ahead ends the iteration, so a later MoveNext returns false
                // instead of continuing past the bad row.
                mNextDataRow = null;
                throw new Exception($"Fehler in Zeile {CurrentLineNo} in Datei '{mFileName}': {ColumnNames.Length} Spalten " +
                    $"wurden erwarten, aber {mCurrent.Length} sind in dieser Zeile vorhanden.");
            }
            // Preload next data line
            mNextDataRow = mReader.ReadLine();

            return true;
        }

        public string this[int index] => GetString(index);

        public string GetString(int index)
        {
            if (index < 0)
            {
                // Negative index means that the value is an input field
                int defaultValueIx = -index - 1;
                if (mColumnDefaultValues == null || defaultValueIx >= mColumnDefaultValues.Count)
                {
                    throw new IndexOutOfRangeException($"Ungültiger negativer Spaltenindex '{index}'.");
                }
                return mColumnDefaultValues[defaultValueIx];
            }

            // Non-negative indices need a current row, so MoveNext must have returned true first.
            if (index >= mCurrent.Length)
            {
                if (mDynamicColumnCount)
                {
                    return null;
                }
                throw new IndexOutOfRangeException($"Ungültiger Spaltenindex '{index}'.");
            }
            return mCurrent[index];
        }

        public double GetDouble(int index, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.InvariantCulture;
            }

            string value = GetString(index);

            // NumberStyles.Any also accepts thousands separators, currency symbols and surrounding
            // whitespace. A null from a short dynamic row fails here and throws.
            if (!double.TryParse(value, NumberStyles.Any, cultureInfo, out var result))
            {
                if (index < 0)
                {
                    throw new Exception($"Fehler beim Parsen der CSV-Datei {mFileName}: Defaultwert '{value}' lässt sich " +
                        $"nicht in eine Fließkommazahl umwandeln.");
                }
                throw new Exception($"Fehler beim Parsen der CSV-Datei {mFileName}: '{value}' in Zeile {CurrentLineNo} in Spalte " +
                    $"{index} ({ColumnNames[index]}) lässt sich nicht in eine Fließkommazahl umwandeln.");
            }
            return result;
        }

        public int CurrentLineNo { get; private set; }
    }
}
