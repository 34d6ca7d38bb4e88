/*
 * A named view box between a minimum and a maximum corner; ProjectData.AktuellerSichtbereich names
 * the current one.
 */
namespace RALRAREX.Application.Model.Persistence
{
    public class Sichtbereich
    {
        public string Name { get; set; }
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
    }
}
