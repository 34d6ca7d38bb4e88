using System.Windows.Controls;

namespace RALRAREX.Application.UI.UIElemente.ExtListView {

    /// <summary>
    /// Column layout of one list view; the list view holds it for its whole life.
    /// </summary>
    public class ListViewLayoutManager {

        private readonly ListView mListView;

        public ListViewLayoutManager(ListView listView) {
            mListView = listView;
        }
    }
}
