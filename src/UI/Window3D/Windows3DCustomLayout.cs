/*
 * Plain settable layout properties for the 3D window (ArchitektenAnsicht, legend flags and
 * position, optional VerteilungTransparent and BauteileDeckkraft, details window state), with no
 * logic of its own.
 */
using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI.Window3D
{
    public class Windows3DCustomLayout : IDetailsFensterLayout
    {
        public bool ArchitektenAnsicht { get; set; }
        public bool Legende { get; set; }
        public int LegendePositionsX { get; set; }
        public int LegendePositionsY { get; set; }
        public bool LegendeHorizontal { get; set; }

        public bool? VerteilungTransparent { get; set; }
        public double? BauteileDeckkraft { get; set; }

        public WindowLayoutState DetailsWindow { get; set; }
    }
}
