/*
 * Exposes whether a change added or removed an element.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public interface IAddRemoveChange
    {
        AddRemove Change { get; }
    }
}
