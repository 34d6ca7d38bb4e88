using System.Collections.Generic;

namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// Material is the material's name; Dicke (m) and Dichte (g/cm³) are null when the part has
    /// none of its own.
    /// </summary>
    public class BauteilBase
    {
        public string Name { get; set; }
        public string Material { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double dX { get; set; }
        public double dY { get; set; }
        public double dZ { get; set; }
        public double? Dicke { get; set; }
        public double? Dichte { get; set; }
        public double WinkelX { get; set; }
        public double WinkelY { get; set; }
        public double WinkelZ { get; set; }
    }

    public class Bauteil : BauteilBase
    {
        public List<Unterbauteil> Unterbauteile { get; set; }
    }

    public class Unterbauteil : BauteilBase
    {
    }
}
