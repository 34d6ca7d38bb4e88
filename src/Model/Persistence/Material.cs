using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// A row of a material table (MaterialReader); MaterialManager turns it into a
    /// Model.Basics.Material.
    /// </summary>
    public class Material
    {
        public string Name { get; set; }
        public double Dichte { get; set; }
        public Color Farbe { get; set; }
        public string RefMaterial { get; set; }
        public string RPSFDatei { get; set; }
    }
}
