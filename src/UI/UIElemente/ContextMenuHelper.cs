/*
 * Sets a context menu item's header and visibility from the selection. With no items it is hidden.
 * With one item its header is the single pattern formatted with that item's ToString. With several
 * it is the multi pattern formatted with the item count.
 */
using System.Windows;
using System.Windows.Controls;
using RALRAREX.Application.UI.ViewModel;
using System.Collections;

namespace RALRAREX.Application.UI.UIElemente
{
    public static class ContextMenuHelper
    {
        public static void DependsOnSelection(this MenuItem thiss, string singleSelectionPattern, string multiSelectionPattern, IList items)
        {
            var selection = items.Count;
            if (selection == 0)
            {
                thiss.Visibility = Visibility.Collapsed;
            }
            else if (selection == 1)
            {
                SetTitleAndVisibility(thiss, singleSelectionPattern, items[0].ToString());
            }
            else if (selection > 1)
            {
                SetTitleAndVisibility(thiss, multiSelectionPattern, selection);
            }
        }

        private static void SetTitleAndVisibility(MenuItem menuItem, string selectionPattern, object data)
        {
            // A null pattern hides the entry for that selection size. For example, "Delete {0}
            // items" with three selected reads "Delete 3 items".
            if(selectionPattern == null)
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }
            menuItem.Visibility = Visibility.Visible;
            menuItem.Header = string.Format(selectionPattern, data);
        }
    }
}
