using System.Windows;
using System.Windows.Media;

namespace RALRAREX.Application.UI.UIElemente
{
    public static class Helper
    {
        /// <summary>
        /// The first element of type T from start upwards (start included), or null. Elements that
        /// are not in the visual tree, such as a Run, continue through their logical parent.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject start) where T : DependencyObject
        {
            var current = start;
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
