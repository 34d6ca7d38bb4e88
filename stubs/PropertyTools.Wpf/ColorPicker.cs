// Stand-in for PropertyTools.Wpf.ColorPicker of the PropertyTools library, which cannot be had here:
// a small working colour picker with only the member the program uses (SelectedColor).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PropertyTools.Wpf
{
    /// <summary>
    /// A button that shows SelectedColor and opens the system colour dialog. The dialog has no
    /// alpha, so a picked colour keeps the alpha of the previous one.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColorProperty_PropertyChanged));

        private readonly Button mButton;

        public ColorPicker()
        {
            mButton = new Button { MinHeight = 20, MinWidth = 30, Background = Brushes.Transparent };
            mButton.Click += Button_Click;
            Content = mButton;
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void SelectedColorProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var color = (Color?)e.NewValue;
            ((ColorPicker)d).mButton.Background = color.HasValue ? new SolidColorBrush(color.Value) : Brushes.Transparent;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var current = SelectedColor ?? Colors.White;
            using (var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(current.R, current.G, current.B) })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedColor = Color.FromArgb(SelectedColor?.A ?? 255, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }
}
