/*
 * A ListView with a shared flat row style, sorting through GridViewSort, saving and restoring
 * column widths, item double-click reporting, and drag-and-drop reordering within the same list.
 * PreviewMouseDown drives row selection and records the drag start point when CanReorder is set.
 * MouseMove starts a drag once the pointer passes the system drag threshold, and Drop maps the
 * target row back to its data item. The list never moves items itself: it raises Reorder with the
 * dragged and target items and leaves the change to subscribers. Drag data uses a per-instance
 * GUID as its format, so only drags begun in this same list are accepted.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.UI.UIElemente.ExtListView;
using System.Windows.Media.Imaging;

namespace RALRAREX.Application.UI.UIElemente
{
    public class ExtendedListView : ListView
    {
        /// <summary>
        /// sourceItem is the dragged data item and targetItem is the data item of the row it was
        /// dropped on; both are data items from ItemContainerGenerator, not row containers.
        /// </summary>
        public delegate void ReorderEventHandler(ExtendedListView listView, object sourceItem, object targetItem);

        public event ReorderEventHandler Reorder;

        public event Action<IViewModel> ItemDoubleClick;

        protected readonly ListViewLayoutManager ExtendedLayout;

        public bool CanReorder { get; set; }

        /// <summary>
        /// Built once in the static constructor and assigned to every instance as
        /// ItemContainerStyle, so all lists share one style object.
        /// </summary>
        private static readonly Style LIST_VIEW_ITEM_STYLE;

        static ExtendedListView()
        {
            LIST_VIEW_ITEM_STYLE = new Style(typeof(ListViewItem));
            LIST_VIEW_ITEM_STYLE.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            LIST_VIEW_ITEM_STYLE.Setters.Add(new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Bottom));
            LIST_VIEW_ITEM_STYLE.Setters.Add(new Setter(MarginProperty, new Thickness(0)));
            LIST_VIEW_ITEM_STYLE.Setters.Add(new Setter(PaddingProperty, new Thickness(0)));

            // The template replaces the default row chrome with a borderless Border whose
            // background is bound to the item's Background, so the triggers below are the only
            // visual feedback for hover and selection.
            var template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" TargetType=""ListViewItem"">
                <Border VerticalAlignment=""Stretch"" BorderThickness=""0"" Background=""{TemplateBinding Background}"">
                   <GridViewRowPresenter Margin=""0"" Content=""{TemplateBinding Content}"" />
                </Border>
             </ControlTemplate>");
            LIST_VIEW_ITEM_STYLE.Setters.Add(new Setter(TemplateProperty, template));

            var hoverTrigger = new System.Windows.Trigger();
            hoverTrigger.Property = IsMouseOverProperty;
            hoverTrigger.Value = true;
            hoverTrigger.Setters.Add(new Setter(BackgroundProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240))));
            LIST_VIEW_ITEM_STYLE.Triggers.Add(hoverTrigger);

            // Added after the hover trigger, so a row that is both selected and hovered gets the
            // selection background, because in WPF the later trigger wins on the same property.
            var selectTrigger = new System.Windows.Trigger();
            selectTrigger.Property = ListBoxItem.IsSelectedProperty;
            selectTrigger.Value = true;
            selectTrigger.Setters.Add(new Setter(BackgroundProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 230, 230))));
            LIST_VIEW_ITEM_STYLE.Triggers.Add(selectTrigger);
        }

        public ExtendedListView()
        {
            ExtendedLayout = new ListViewLayoutManager(this);
            ItemContainerStyle = LIST_VIEW_ITEM_STYLE;

            this.SetValue(GridViewSort.AutoSortProperty, true);

            // The sort glyphs are loaded as pack resources of the assembly this code runs in, so
            // the images have to be compiled into that assembly.
            var appname = Assembly.GetExecutingAssembly().GetName().Name;

            var ascuri = new Uri(@"pack://application:,,,/" + appname + ";component/UI/Media/sortasc.png");
            this.SetValue(GridViewSort.SortGlyphAscendingProperty, new BitmapImage(ascuri));

            var descuri = new Uri(@"pack://application:,,,/" + appname + ";component/UI/Media/sortdesc.png");
            this.SetValue(GridViewSort.SortGlyphDescendingProperty, new BitmapImage(descuri));

            // A new GUID per instance makes the drag data format unique, so DragEnter and Drop
            // turn away data dragged from any other list, including another ExtendedListView.
            mUniqueListIdentifier = Guid.NewGuid().ToString();
            this.BorderThickness = new Thickness(0);

            PreviewMouseDown += ExtendedListView_PreviewMouseDown;
            MouseMove += ExtendedListView_MouseMove;

            DragEnter += ExtendedListView_DragEnter;
            Drop += ExtendedListView_Drop;

            MouseDoubleClick += ExtendedListView_MouseDoubleClick;
        }

        /// <summary>
        /// Returns null when View is not a GridView. Otherwise it returns one width per column in
        /// display order, in the form SetColumnWidths takes back.
        /// </summary>
        public double[] GetColumnWidths()
        {
            var view = View as GridView;
            if (view == null)
            {
                return null;
            }
            GridViewColumnCollection columns = view.Columns;
            var widths = new double[columns.Count];
            int i = 0;
            foreach (GridViewColumn column in columns)
            {
                widths[i++] = column.Width;
            }
            return widths;
        }

        public void SetColumnWidths(double[] widths)
        {
            var view = View as GridView;
            if (view == null || widths == null)
            {
                return;
            }
            // Only the overlap is applied: 3 widths on a 5-column view set the first 3 columns,
            // and surplus widths are ignored.
            for (int i = 0; i < widths.Length && i < view.Columns.Count; i++)
            {
                view.Columns[i].Width = widths[i];
            }
        }


        private void ExtendedListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var invoke = ItemDoubleClick;
            if (invoke == null)
            {
                return;
            }

            // The event fires only when the clicked element's DataContext implements IViewModel;
            // any other double-click is ignored.
            if (e.OriginalSource is FrameworkElement targetElement)
            {
                if (targetElement.DataContext is IViewModel viewModelElement)
                {
                    invoke(viewModelElement);
                }
            }
        }

        private void ExtendedListView_Drop(object sender, DragEventArgs e)
        {
            // Cleared first so a later mouse move without a new press cannot start another drag,
            // even when the drop is refused below.
            dragStart = null;

            if (!CanReorder)
            {
                return;
            }

            // The data must carry this list's own format, and the event must come from this list
            // itself.
            if (!e.Data.GetDataPresent(mUniqueListIdentifier) || sender != e.Source)
            {
                return;
            }

            //get the target item
            var targetItem = Helper.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
            // Dropping on empty space with no row under it finds no ListViewItem, so nothing is
            // reordered.
            if (targetItem == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // Converts the row container to its data item so the handler gets the same kind of
            // object as the dragged source.
            var targetDataItem = this.ItemContainerGenerator.ItemFromContainer(targetItem);

            e.Effects = DragDropEffects.Move;

            Reorder?.Invoke(this, e.Data.GetData(mUniqueListIdentifier), targetDataItem);
        }

        private void ExtendedListView_DragEnter(object sender, DragEventArgs e)
        {
            // Foreign data, a drag from elsewhere or a list that cannot reorder gets no drop
            // effect, and any pending drag start is cleared.
            if (!e.Data.GetDataPresent(mUniqueListIdentifier) || sender != e.Source || !CanReorder)
            {
                dragStart = null;
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Pointer position at the last press on a row, recorded only while CanReorder is set; null
        /// means no drag can start.
        /// </summary>
        Point? dragStart = null;
        private ListViewItem hitListViewItem;
        private readonly string mUniqueListIdentifier;

        private void ExtendedListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Selection is set here in the preview phase, before the row handles the press; a
            // press outside any row leaves the selection alone and cancels any drag.
            hitListViewItem = Helper.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
            if (hitListViewItem == null)
            {
                dragStart = null;
                return;
            }
            var obj = hitListViewItem.DataContext;
            // With Ctrl held, the item is toggled in SelectedItems; otherwise it is set as
            // SelectedItem. Any mouse button, right-click included, takes this path.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (this.SelectedItems.Contains(obj))
                {
                    this.SelectedItems.Remove(obj);
                }
                else
                {
                    this.SelectedItems.Add(obj);
                }
                // Handled, so the row's own Ctrl-click does not toggle it back.
                e.Handled = true;
            }
            else
            {
                this.SelectedItem = obj;
            }

            // Recorded for Ctrl-clicks too, so a Ctrl-press can also begin a drag.
            if (CanReorder)
            {
                dragStart = e.GetPosition(null);
            }
        }

        private void ExtendedListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!CanReorder)
            {
                return;
            }

            // Both positions come from GetPosition(null), so they share one reference frame and
            // their difference is the movement since the press.
            if (dragStart != null && hitListViewItem != null)
            {
                //get the position
                var position = e.GetPosition(null);
                //calculate the offset between the position and our drag start
                var distance = dragStart.Value - position;
                // Moving with no button held keeps dragStart; if the minimum horizontal drag
                // distance is 4, moving 5 pixels sideways with the left button down starts the
                // drag.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A drag event should be started if the pointer moved more than the minimum drag distance in any direction.
                    if (Math.Abs(distance.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(distance.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        //get source item
                        var sourceItem = this.ItemContainerGenerator.ItemFromContainer(hitListViewItem);
                        // A pressed row with no data item cancels the pending drag.
                        if (sourceItem == null)
                        {
                            dragStart = null;
                            return;
                        }

                        //drag
                        DataObject data = new DataObject(mUniqueListIdentifier, sourceItem);
                        // DoDragDrop runs the whole drag and returns once it ends; a drop on this
                        // list raises Reorder from the Drop handler.
                        DragDrop.DoDragDrop(hitListViewItem, data, DragDropEffects.Move | DragDropEffects.Scroll);
                    }
                }
            }
        }
    }
}
