/*
 * Change-notifying object that exposes read-only and editable flags as two separate properties.
 */
using System.ComponentModel;
namespace RALRAREX.Application.UI.ViewModel
{
    public interface IEditable : INotifyPropertyChanged
    {
        bool IsReadOnly { get; }
        bool IsEditable { get; }
    }
}
