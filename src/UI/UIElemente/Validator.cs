using System.Windows;
using System.Windows.Controls;

namespace RALRAREX.Application.UI.UIElemente
{
    public static class Validator
    {
        /// <summary>
        /// True when a binding of the element has a validation error.
        /// </summary>
        public static bool GetError(DependencyObject element)
        {
            return Validation.GetHasError(element);
        }
    }
}
