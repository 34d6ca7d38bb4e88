namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// A row of the nuclide table (NuklidReader); NuklidManager turns it into a
    /// Model.Basics.Nuklid.
    /// </summary>
    public class Nuklid
    {
        public string Name { get; set; }
        public double Aequivalentdosisleistungskonstante { get; set; }
        public double HalbwertszeitWert { get; set; }
        public string HalbwertszeitEinheit { get; set; }
    }
}
