using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Attached properties of a ListView: with AutoSort a click on a column header sorts the items by the
    /// path of the column's DisplayMemberBinding, a second click on the same header reverses the order.
    /// The sorted header shows the glyph of its direction.
    /// </summary>
    public static class GridViewSort {

        public static readonly DependencyProperty AutoSortProperty = DependencyProperty.RegisterAttached("AutoSort", typeof(bool), typeof(GridViewSort), new PropertyMetadata(false, AutoSortProperty_PropertyChanged));

        public static readonly DependencyProperty SortGlyphAscendingProperty = DependencyProperty.RegisterAttached("SortGlyphAscending", typeof(ImageSource), typeof(GridViewSort));

        public static readonly DependencyProperty SortGlyphDescendingProperty = DependencyProperty.RegisterAttached("SortGlyphDescending", typeof(ImageSource), typeof(GridViewSort));

        /// <summary>
        /// The header with the glyph, kept on the ListView so the glyph can be moved on the next sort.
        /// </summary>
        private static readonly DependencyProperty SortedHeaderProperty = DependencyProperty.RegisterAttached("SortedHeader", typeof(GridViewColumnHeader), typeof(GridViewSort));

        private static void AutoSortProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var listView = d as ListView;
            if (listView == null) {
                return;
            }
            listView.RemoveHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
            if ((bool)e.NewValue) {
                listView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
            }
        }

        private static void ColumnHeader_Click(object sender, RoutedEventArgs e) {
            var listView = (ListView)sender;
            var header = e.OriginalSource as GridViewColumnHeader;
            // Only columns that show a property can be sorted; the filler header has no column.
            var path = (header?.Column?.DisplayMemberBinding as Binding)?.Path?.Path;
            if (string.IsNullOrEmpty(path)) {
                return;
            }

            var direction = ListSortDirection.Ascending;
            var sortDescriptions = listView.Items.SortDescriptions;
            if (sortDescriptions.Count > 0 && sortDescriptions[0].PropertyName == path && sortDescriptions[0].Direction == ListSortDirection.Ascending) {
                direction = ListSortDirection.Descending;
            }
            sortDescriptions.Clear();
            sortDescriptions.Add(new SortDescription(path, direction));

            var previous = (GridViewColumnHeader)listView.GetValue(SortedHeaderProperty);
            if (previous != null) {
                RemoveGlyph(previous);
            }
            var glyph = (ImageSource)listView.GetValue(direction == ListSortDirection.Ascending ? SortGlyphAscendingProperty : SortGlyphDescendingProperty);
            var layer = AdornerLayer.GetAdornerLayer(header);
            if (glyph != null && layer != null) {
                layer.Add(new SortGlyphAdorner(header, glyph));
            }
            listView.SetValue(SortedHeaderProperty, header);
        }

        private static void RemoveGlyph(GridViewColumnHeader header) {
            var layer = AdornerLayer.GetAdornerLayer(header);
            var adorners = layer?.GetAdorners(header);
            if (adorners == null) {
                return;
            }
            foreach (var adorner in adorners) {
                if (adorner is SortGlyphAdorner) {
                    layer.Remove(adorner);
                }
            }
        }

        /// <summary>
        /// Draws the glyph at the right edge of the header, centred vertically.
        /// </summary>
        private class SortGlyphAdorner : Adorner {

            private readonly ImageSource mGlyph;

            public SortGlyphAdorner(UIElement header, ImageSource glyph)
                : base(header) {
                mGlyph = glyph;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext) {
                base.OnRender(drawingContext);
                var size = AdornedElement.RenderSize;
                var x = size.Width - mGlyph.Width - 5;
                var y = (size.Height - mGlyph.Height) / 2;
                if (x > 0) {
                    drawingContext.DrawImage(mGlyph, new Rect(x, y, mGlyph.Width, mGlyph.Height));
                }
            }
        }
    }
}
