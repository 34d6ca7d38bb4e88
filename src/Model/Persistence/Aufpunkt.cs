/*
 * Stored form of an Aufpunkt: its name, type and dose limits and, for each of its positions, the
 * stay time and which source positions count as active or inactive there.
 */
using System.Collections.Generic;

using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Model.Persistence
{
    public class Aufpunkt
    {
        public string Name { get; set; }
        public AufpunktTyp Typ { get; set; }
        /// <summary>
        /// The hourly limit in µSv is always present; the yearly limit in mSv is nullable and stays
        /// null when none is given.
        /// </summary>
        public double DLgrenz_µSvPerHour { get; set; }
        public double? DLgrenz_mSvPerAnno { get; set; }
        public AufpunktPosition[] Positionen { get; set; }
    }

    /// <summary>
    /// Position is the name of a position; the source positions are referenced by source and
    /// position name.
    /// </summary>
    public class AufpunktPosition
    {
        public string Position { get; set; }
        /// <summary>
        /// Stay time at this position, in minutes.
        /// </summary>
        public double AufenthaltszeitMin { get; set; }
        public List<QuellePositionReference> AktiveQuellePositionen { get; set; }
        public List<QuellePositionReference> InaktiveQuellePositionen { get; set; }
    }

    public class QuellePositionReference
    {
        /// <summary>
        /// Both names are set together; the class has no parameterless constructor.
        /// </summary>
        public QuellePositionReference(string quelle, string position)
        {
            Quelle = quelle;
            Position = position;
        }

        public string Quelle { get; set; }
        public string Position { get; set; }
    }
}
