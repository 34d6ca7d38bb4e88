/*
 * Saved layout of the distribution list: the details-window state and the column widths.
 */
using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI.Verteilungen
{
    class VerteilungenListeLayout : IDetailsFensterLayout
    {
        public WindowLayoutState DetailsWindow { get; set; }
        public double[] ColumnWidths { get; set; }
    }
}
