using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Abstract base implementation of a value converter based <see cref="GridViewColumn">GridViewColumn</see>.
    /// The column can be used to display images in the cell of a <see cref="GridView">GridView</see> using the <see cref="IValueConverter">IValueConverter</see> interface
    /// to convert values into <see cref="ImageSource">ImageSource</see> instances.
    /// </summary>
    public abstract class ImageGridViewColumn : GridViewColumn, IValueConverter {

        // *******************************************************************
        /// <summary>
        /// Gets the image source of the specified value.
        /// </summary>
        /// <remarks>
        /// Override this method in a derived class to perform the conversion. No type check is performed.
        /// </remarks>
        /// <param name="value">The value to convert to.</param>
        /// <returns>The <see cref="ImageSource">ImageSource</see> of the specified value.</returns>
        protected abstract ImageSource GetImageSource(object value);

        // *******************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageGridViewColumn"/> class.
        /// </summary>
        protected ImageGridViewColumn()
            : this(Stretch.None) {
        }

        // *******************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageGridViewColumn">ImageGridViewColumn</see> class.
        /// </summary>
        /// <param name="imageStretch">The image stretch to apply on all image columns.</param>

        protected ImageGridViewColumn(Stretch imageStretch) {

            // Each cell gets its own Image built from this factory.
            var factory = new FrameworkElementFactory(typeof(Image));

            // No Path, so the Image source is the whole row item passed through this column's
            // converter.
            var sourceBinding = new Binding();
            sourceBinding.Converter = this;
            // One-way only, because ConvertBack always throws.
            sourceBinding.Mode = BindingMode.OneWay;
            factory.SetBinding(Image.SourceProperty, sourceBinding);

            var stretchBinding = new Binding();
            // Binding to a constant source gives every cell the same Stretch, fixed when the
            // column is constructed; the parameterless constructor uses Stretch.None, showing
            // images at their own size.
            stretchBinding.Source = imageStretch;
            factory.SetBinding(Image.StretchProperty, stretchBinding);

            var template = new DataTemplate();
            template.VisualTree = factory;

            // The column relies on CellTemplate, so DisplayMemberBinding must stay unset or it
            // would replace the image.
            this.CellTemplate = template;
        }

        // *******************************************************************
        /// <summary>
        /// Converts the specified value by calling <see cref="GetImageSource">GetImageSource</see>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target <see cref="Type">Type</see> to convert the value to. Ignored in this implementation.</param>
        /// <param name="parameter">The parameter to use when converting the value. Ignored in this implementation.</param>
        /// <param name="culture">The current thread's <see cref="System.Globalization.CultureInfo">CultureInfo</see>. Ignored in this implementation.</param>
        /// <returns>
        /// The converted value.
        /// </returns>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // No type check here, unlike ConverterGridViewColumn; null or any row item reaches
            // GetImageSource unchanged.
            return this.GetImageSource(value);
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
            throw new NotSupportedException();
        }

        // *******************************************************************
    }
}
