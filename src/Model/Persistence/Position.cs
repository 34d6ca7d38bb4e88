/*
 * Position holds a named point and its own shielding; Abschirmung is the material and thickness
 * pair that Quelle and QuellePosition also use.
 */
namespace RALRAREX.Application.Model.Persistence
{
    public class Position
    {
        /// <summary>
        /// QuellePosition.Position refers to a position by this name, and PositionResolver keeps
        /// the first of equal names.
        /// </summary>
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Abschirmung Abschirmung { get; set; }
    }

    /// <summary>
    /// Material name and thickness in metres.
    /// </summary>
    public class Abschirmung
    {
        public string Material { get; set; }
        public double Dicke { get; set; }
    }
}
