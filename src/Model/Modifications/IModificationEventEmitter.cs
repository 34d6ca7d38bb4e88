/*
 * Exposes one event that hands an IModificationSequence to ApplyModifications handlers.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public interface IModificationEventEmitter
    {
        event ApplyModifications ModificationFinished;
    }
}
