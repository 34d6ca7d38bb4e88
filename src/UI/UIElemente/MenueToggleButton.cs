using System.Windows.Controls.Primitives;

namespace RALRAREX.Application.UI.UIElemente
{
    /// <summary>
    /// Toggle button of the main menu; checked while the window it stands for is open.
    /// </summary>
    public class MenueToggleButton : ToggleButton
    {
    }
}
