namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// Nuklid is the nuclide's name; RedFaktor and AnzahlProTag are missing in older files.
    /// </summary>
    public class Quelle
    {
        public string Name { get; set; }
        public string Nuklid { get; set; }
        public double Aktivitaet { get; set; }
        public double? RedFaktor { get; set; }
        public int? AnzahlProTag { get; set; }
        public Abschirmung Abschirmung { get; set; }
        public QuellePosition[] Positionen { get; set; }
    }

    public class QuellePosition
    {
        public string Position { get; set; }
        public double AufenthaltszeitMin { get; set; }
        public double VersatzzeitMin { get; set; }
        public Abschirmung Abschirmung { get; set; }
    }
}
