using System.Collections.Generic;

namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// The content of a project file; the property names are the file format.
    /// </summary>
    public class ProjectData
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool? AdaptiveFn { get; set; }
        public List<Aufpunkt> Aufpunkte { get; set; }
        public List<Bauteil> Bauteile { get; set; }
        public List<Quelle> Quellen { get; set; }
        public List<Position> Positionen { get; set; }
        public List<Verteilung> Verteilungen { get; set; }
        public List<Sichtbereich> Sichtbereiche { get; set; }
        public string AktuellerSichtbereich { get; set; }
    }
}
