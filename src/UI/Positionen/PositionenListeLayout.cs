using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI.Positionen
{
    /// <summary>
    /// Saved with the window layout: the state of the attached details window and the list column
    /// widths.
    /// </summary>
    class PositionenListeLayout : IDetailsFensterLayout
    {
        public WindowLayoutState DetailsWindow { get; set; }
        public double[] ColumnWidths { get; set; }
    }
}
