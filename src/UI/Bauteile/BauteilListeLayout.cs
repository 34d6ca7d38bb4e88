/*
 * Saved layout of the list window: the details window state, the chosen test nuclide by name, and
 * the column widths.
 */
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Bauteile;

internal class BauteilListeLayout : IDetailsFensterLayout
{
    public WindowLayoutState DetailsWindow { get; set; }
    public string TestNuklidName { get; set; }
    public double[] ColumnWidths { get; set; }
}
