using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// Tool window of the 3D view showing the dose-rate colour bands of the settings. Closing it
    /// only hides it, so the 3D view can show it again.
    /// </summary>
    public partial class LegendeWindow : Window
    {
        public LegendeWindow()
        {
            InitializeComponent();
        }

        public Orientation LegendeOrientation
        {
            get { return ctrlLegende.Orientation; }
            set { ctrlLegende.Orientation = value; }
        }

        /// <summary>
        /// One swatch per band, labelled with its upper limit; the last band is open-ended.
        /// </summary>
        private void UpdateLegende()
        {
            var farben = App.SETTINGS.DosisleistungsColors;
            ctrlLegende.Children.Clear();
            for (int i = 0; i < farben.Length; i++)
            {
                var text = i < farben.Length - 1 ? "< " + farben[i].Key.ToString(App.CULTURE) : "≥ " + farben[i - 1].Key.ToString(App.CULTURE);

                var eintrag = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
                eintrag.Children.Add(new Border
                {
                    Width = 16,
                    Height = 16,
                    Background = new SolidColorBrush(farben[i].Value.ToWindowsColor()),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1)
                });
                eintrag.Children.Add(new TextBlock { Text = text, Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
                ctrlLegende.Children.Add(eintrag);
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilt on every show, so changed settings appear the next time.
            if (IsVisible)
            {
                UpdateLegende();
            }
        }

        private void ctrlMenuAusrichtung_Click(object sender, RoutedEventArgs e)
        {
            LegendeOrientation = LegendeOrientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            // The toggle of the 3D view follows, so its next click shows the legend again.
            if (Owner is Window3D window3D)
            {
                window3D.ctrlButtonLegende.IsChecked = false;
            }
        }
    }
}
