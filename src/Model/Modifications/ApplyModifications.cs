/*
 * Delegate for handlers that receive one IModificationSequence and return nothing.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public delegate void ApplyModifications(IModificationSequence modifications);
}
