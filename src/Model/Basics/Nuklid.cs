using System;

namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// A nuclide of the nuclide table. The half-life is given as value and unit (s, min, h, d, a).
    /// </summary>
    public class Nuklid
    {
        public Nuklid(string name, double aequivalentdosisleistungskonstante, double halbwertszeitWert, string halbwertszeitEinheit)
        {
            Name = name;
            Aequivalentdosisleistungskonstante = aequivalentdosisleistungskonstante;
            HWZmin = halbwertszeitWert * GetMinutenProEinheit(halbwertszeitEinheit);
        }

        public string Name { get; }

        /// <summary>
        /// h10 in (mSv m²)/(h GBq).
        /// </summary>
        public double Aequivalentdosisleistungskonstante { get; }

        public double HWZmin { get; }

        public double HWZh => HWZmin / 60;

        /// <summary>
        /// Decay constant per minute, ln 2 / half-life in minutes.
        /// </summary>
        public double Tau => Math.Log(2) / HWZmin;

        private static double GetMinutenProEinheit(string einheit)
        {
            switch (einheit?.Trim())
            {
                case "s": return 1.0 / 60;
                case "min": return 1;
                case "h": return 60;
                case "d": return 60 * 24;
                case "a": return 60 * 24 * 365.25;
                default: throw new Exception($"Unbekannte Einheit der Halbwertszeit '{einheit}'.");
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
