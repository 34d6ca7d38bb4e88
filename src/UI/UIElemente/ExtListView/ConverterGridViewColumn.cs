using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Abstract base implementation of a value converter based <see cref="GridViewColumn">GridViewColumn</see>.
    /// The column can be used to display values in the cell of a <see cref="GridView">GridView</see> using the <see cref="IValueConverter">IValueConverter</see> interface
    /// to convert values to be displayed.
    /// </summary>
    public abstract class ConverterGridViewColumn : GridViewColumn, IValueConverter {

        /// <summary>
        /// Fixed at construction; every row item shown in this column must be an instance of this
        /// type.
        /// </summary>
        private readonly Type bindingType;

        // *******************************************************************
        /// <summary>
        /// Gets the <see cref="Type">Type</see> which is the type of the binding expression for this column.
        /// </summary>
        /// <value>
        /// The <see cref="Type">Type</see> of the binding expression of this column.
        /// </value>
        public Type BindingType {
            get { return bindingType; }
        }

        // *******************************************************************
        /// <summary>
        /// Called to convert the specified value.
        /// </summary>
        /// <remarks>
        /// This method is supposed to convert the specified value to be displayed in the column cell. Override this method in a derived class to
        /// perform the conversion. No type checking has to be performed.
        /// </remarks>
        /// <param name="value">The value to convert of the specified type.</param>
        /// <returns>
        /// The converted value.
        /// </returns>
        protected abstract object ConvertValue(object value);


        // *******************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterGridViewColumn">ConverterGridViewColumn</see> class.
        /// </summary>
        /// <param name="bindingType"><see cref="Type">Type</see> which is the type of the binding expression for this column.</param>

        protected ConverterGridViewColumn(Type bindingType) {

            if (bindingType == null) {
                throw new ArgumentNullException("bindingType");
            }
            this.bindingType = bindingType;

            // A binding without a Path binds to the whole row item, so the converter receives the
            // row object, not one of its properties.
            var binding = new Binding();
            // One-way only, because ConvertBack always throws.
            binding.Mode = BindingMode.OneWay;
            binding.Converter = this;
            // Text cells are produced through this column's converter; in WPF a
            // DisplayMemberBinding takes precedence over any CellTemplate set on the column.
            this.DisplayMemberBinding = binding;
        }


        // *******************************************************************
        /// <summary>
        /// Converts the specified value by calling <see cref="ConvertValue">ConvertValue</see> after checking the type.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target <see cref="Type">Type</see> to convert the value to. Ignored in this implementation.</param>
        /// <param name="parameter">The parameter to use when converting the value. Ignored in this implementation.</param>
        /// <param name="culture">The current thread's <see cref="System.Globalization.CultureInfo">CultureInfo</see>. Ignored in this implementation.</param>
        /// <returns>
        /// The converted value.
        /// </returns>
        /// <exception cref="InvalidOperationException">The specified <paramref name="value">value</paramref> is not an instance of type <see cref="ConverterGridViewColumn.BindingType">BindingType</see>. </exception>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {

            // IsInstanceOfType returns false for null, so a null row item also throws here.
            // Derived ConvertValue implementations therefore never see null or a foreign type.
            if (!bindingType.IsInstanceOfType(value)) {
                throw new InvalidOperationException();
            }

            return ConvertValue(value);
        }

        // *******************************************************************
        /// <summary>
        /// Converts back. Not supported by this column.
        /// </summary>
        /// <param name="value">The value to convert back.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The converted back value</returns>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Never reached while the binding stays one-way.
            throw new NotSupportedException();
        }
        // *******************************************************************
    }
}
