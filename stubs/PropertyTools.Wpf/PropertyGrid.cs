// Stand-in for PropertyTools.Wpf.PropertyGrid of the PropertyTools library, which cannot be had here:
// a small working property grid with only the member the program uses (SelectedObject).
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf
{
    /// <summary>
    /// Lists the public settable properties of SelectedObject with one editor each, grouped by
    /// [Category], labelled by [DisplayName], with [Description] as tooltip. Properties of a type
    /// that cannot be edited as text, a check box or a choice are left out.
    /// </summary>
    public class PropertyGrid : UserControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, SelectedObjectProperty_PropertyChanged));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private static void SelectedObjectProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyGrid)d).Build(e.NewValue);
        }

        private void Build(object selectedObject)
        {
            var panel = new StackPanel();
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            if (selectedObject == null)
            {
                return;
            }

            var properties = TypeDescriptor.GetProperties(selectedObject).Cast<PropertyDescriptor>()
                .Where(p => p.IsBrowsable && !p.IsReadOnly && IsEditable(p.PropertyType));
            foreach (var category in properties.GroupBy(p => p.Category))
            {
                var grid = new Grid { Margin = new Thickness(4) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                foreach (var property in category)
                {
                    var row = grid.RowDefinitions.Count;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var label = new Label { Content = property.DisplayName, ToolTip = property.Description };
                    var editor = CreateEditor(property);
                    editor.ToolTip = property.Description;
                    editor.Margin = new Thickness(2);
                    Grid.SetRow(label, row);
                    Grid.SetRow(editor, row);
                    Grid.SetColumn(editor, 1);
                    grid.Children.Add(label);
                    grid.Children.Add(editor);
                }
                panel.Children.Add(new GroupBox { Header = category.Key, Content = grid, Margin = new Thickness(2) });
            }
        }

        /// <summary>
        /// Only strings, primitives, enums and decimal count as editable here, so properties of any
        /// other type, colours and dates among them, get no row at all, unlike the library's grid,
        /// which offers editors for such types.
        /// </summary>
        private static bool IsEditable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal);
        }

        private FrameworkElement CreateEditor(PropertyDescriptor property)
        {
            var binding = new Binding(property.Name)
            {
                Source = SelectedObject,
                Mode = BindingMode.TwoWay,
                ValidatesOnExceptions = true
            };

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(bool))
            {
                var checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);
                return checkBox;
            }
            if (type.IsEnum)
            {
                var comboBox = new ComboBox { ItemsSource = Enum.GetValues(type) };
                comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
                return comboBox;
            }

            var textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            textBox.SetBinding(TextBox.TextProperty, binding);
            return textBox;
        }
    }
}
