/*
 * Picks the position a newly created item should refer to. With no positions, it adds one named
 * "Neue Position" at 0, 0, 0 through Modify without calling Finish; otherwise it takes the single
 * selected position, or else the first one.
 */
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using System.Linq;

namespace RALRAREX.Application.UI.Positionen
{
    public static class PositionUiHelper
    {
        public static IPosition GetNewPosition(Project project)
        {
            IPosition position = null;
            if (!project.Positionen.Any())
            {
                position = project.Modify.Positionen.AddPosition("Neue Position", 0, 0, 0);
            }
            else
            {
                // wenn ein Start-Position ausgewählt ist, dann nimm diese, ansonsten die erste vorhandene
                position = project.SelectionManager.GetSingleSelectedItem<IPosition>();
                if (position == null)
                    position = project.Positionen.First();
            }

            return position;
        }
    }
}
