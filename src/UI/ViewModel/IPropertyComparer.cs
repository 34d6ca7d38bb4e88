/*
 * Receives a property name together with its original and new value for comparison.
 */
namespace RALRAREX.Application.UI.ViewModel
{
    internal interface IPropertyComparer
    {
        void Compare(string name, object originalValue, object newValue);
    }
}
