using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RALRAREX.Application.UI.UIElemente
{
    /// <summary>
    /// A text that looks like a hyperlink and raises Clicked when it is clicked with the left mouse button.
    /// </summary>
    public class LinkLabel : TextBlock
    {
        public static readonly RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LinkLabel));

        public event RoutedEventHandler Clicked
        {
            add { AddHandler(ClickedEvent, value); }
            remove { RemoveHandler(ClickedEvent, value); }
        }

        public LinkLabel()
        {
            Foreground = Brushes.Blue;
            TextDecorations = System.Windows.TextDecorations.Underline;
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RoutedEventArgs(ClickedEvent, this));
        }
    }
}
