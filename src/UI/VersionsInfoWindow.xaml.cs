using System.Diagnostics;
using System.Windows;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Interaktionslogik für VersionsInfoWindow xaml
    /// </summary>
    public partial class VersionsInfoWindow : Window
    {
        public VersionsInfoWindow()
        {
            InitializeComponent();

            // Both texts are set once at construction and never refreshed.
            ctrlTextVersion.Text = Utils.ProgramVersionHelper.VERSION;
            ctrlTextCopyright.Text = Utils.ProgramVersionHelper.COPYRIGHT;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The link is opened with the system's default handler for the URL.
            Process.Start("http://www.vendor.example/");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
