/*
 * Exposes an array of ModificationBase entries, generic queries filtering it by type, and a
 * CalculationRelevantChanges flag.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public interface IModificationSequence
    {
        ModificationBase[] Sequence { get; }
        bool HasType<T>() where T : ModificationBase;
        T[] GetType<T>() where T : ModificationBase;
        bool CalculationRelevantChanges { get; }
    }
}
