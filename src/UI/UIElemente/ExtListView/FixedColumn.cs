using System.Windows.Controls;
using System.Windows;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Implements fixed widths of grid view columns.
    /// </summary>
    public sealed class FixedColumn : LayoutColumn {

        // *******************************************************************
        /// <summary>
        /// Property of the <see cref="GridViewColumn"/> used on a specified gridView column in order to specify a fixed column width of the containing gridView.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached("Width", typeof(double), typeof(FixedColumn));

        // *******************************************************************
        private FixedColumn() {
        }

        // *******************************************************************
        /// <summary>
        /// Gets the value of the width property.
        /// </summary>
        /// <param name="obj">The column to get the width property from.</param>
        /// <returns>The width of the column.</returns>
        public static double GetWidth(DependencyObject obj) {
            // The property is registered without metadata, so an unset column yields 0.0 here; use
            // IsFixedColumn to tell "unset" apart from a real width of 0.
            return (double)obj.GetValue(WidthProperty);
        }

        // *******************************************************************
        /// <summary>
        /// Sets the value of the width property.
        /// </summary>
        /// <param name="obj">The column.</param>
        /// <param name="width">The width.</param>
        public static void SetWidth(DependencyObject obj, double width) {
            // Stores a local value, which is the only kind IsFixedColumn and GetFixedWidth
            // recognise.
            obj.SetValue(WidthProperty, width);
        }


        // *******************************************************************
        /// <summary>
        /// Determines whether the specified column is a fixed column.
        /// </summary>
        /// <param name="column">The column to test.</param>
        /// <returns>
        ///   <c>true</c> if the specified column is a fixed column; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFixedColumn(GridViewColumn column) {
            // Null is answered with false instead of the ArgumentNullException that
            // HasPropertyValue would throw.
            if (column == null) {
                return false;
            }

            // Only a locally set double counts; a width coming from a style or a binding makes the
            // column non-fixed.
            return LayoutColumn.HasPropertyValue(column, WidthProperty);
        }

        // *******************************************************************
        /// <summary>
        /// Gets the fixed width.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The fixed width or <c>null</c> if there is no fixed width specified.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="column">column</paramref> is null.</exception>
        public static double? GetFixedWidth(GridViewColumn column) {
            // Unlike IsFixedColumn, a null column throws here.
            return LayoutColumn.GetColumnWidth(column, WidthProperty);
        }

        // *******************************************************************
        /// <summary>
        /// Applies the specified width.
        /// </summary>
        /// <param name="gridViewColumn">The grid view column.</param>
        /// <param name="width">The width.</param>
        /// <returns>The grid view column.</returns>
        public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width) {
            SetWidth(gridViewColumn, width);
            // Returns the same column so it can be used inline, e.g. ApplyWidth(new
            // GridViewColumn(), 40).
            return gridViewColumn;
        }
    }
}
