using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace RALRAREX.Application.UI.UIElemente
{
    /// <summary>
    /// The header row above every window, which has no system caption: the title and a close button.
    /// </summary>
    public class WindowHeader : UserControl
    {
        private readonly TextBlock mTitle;

        public WindowHeader()
        {
            mTitle = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold };

            var closeButton = new Button { Content = "X", Width = 32, Height = 32, BorderThickness = new Thickness(0), ToolTip = "Schließen" };
            // Inside the caption area of the WindowChrome a click only reaches elements marked
            // as hit-test visible.
            WindowChrome.SetIsHitTestVisibleInChrome(closeButton, true);
            closeButton.Click += (sender, e) => Window.GetWindow(this)?.Close();

            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Right);
            panel.Children.Add(closeButton);
            panel.Children.Add(mTitle);
            Content = panel;
        }

        public string Title
        {
            get { return mTitle.Text; }
            set { mTitle.Text = value; }
        }
    }
}
