/*
 * Exposes an observable list of items of type T.
 */
using System.Collections.ObjectModel;

namespace RALRAREX.Application.UI.ViewModel
{
    internal interface IViewModelList<T>
    {
        ObservableCollection<T> List { get; }
    }
}
