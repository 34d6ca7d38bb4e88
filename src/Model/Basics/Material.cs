namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// A shielding material of the current material set. Without a reference material the
    /// material has its own RPSF tables; otherwise it uses those of RefMaterialName, scaled by
    /// density.
    /// </summary>
    public class Material
    {
        public string Name { get; set; }

        /// <summary>
        /// g/cm³
        /// </summary>
        public double Dichte { get; set; }

        public string RefMaterialName { get; set; }

        public IMaterialRPSFResolver RPSFs { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
