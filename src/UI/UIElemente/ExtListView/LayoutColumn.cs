using System.Windows.Controls;
using System.Windows;
using System;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Base class for column layout implementations.
    /// </summary>
    public abstract class LayoutColumn {

        /// <summary>
        /// Determines whether the specified column has the property value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="dp">The property to check for.</param>
        /// <returns>
        ///   <c>true</c> if the specified column has the property value; otherwise, <c>false</c>.
        /// </returns>
        protected static bool HasPropertyValue(GridViewColumn column, DependencyProperty dp) {

            if (column == null) {
                throw new ArgumentNullException("column");
            }

            // ReadLocalValue yields DependencyProperty.UnsetValue when nothing is set locally and
            // a binding expression when the value is bound; neither matches the property type, so
            // both count as "no value".
            var value = column.ReadLocalValue(dp);

            if (value != null && value.GetType() == dp.PropertyType) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the column width.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="dp">The property with the width.</param>
        /// <returns>The column width or null.</returns>
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp) {

            if (column == null) {
                throw new ArgumentNullException("column");
            }

            var value = column.ReadLocalValue(dp);

            // The cast requires dp to be registered with type double; any other property type
            // throws InvalidCastException.
            if (value != null && value.GetType() == dp.PropertyType) {
                return (double)value;
            }

            return null;
        }
    }
}
