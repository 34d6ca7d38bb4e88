/*
 * Holds the sub-part list column widths that the details window saves and restores.
 */
using RALRAREX.Application.Configuration;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Bauteile;

internal class BauteilDetailsLayout
{
    public double[] ColumnWidths { get; set; }
}
