/*
 * Wraps the collector's list without copying it, so a sequence from GetSequence sees records added
 * later. Finish switches the collector to a new list, which fixes the finished sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALRAREX.Application.Model.Modifications
{
    internal class ModificationSequence : IModificationSequence
    {
        private readonly List<ModificationBase> mModifications;

        public ModificationSequence(List<ModificationBase> modifications)
        {
            mModifications = modifications;
        }

        /// <summary>
        /// A new array on each call, in recording order.
        /// </summary>
        public ModificationBase[] Sequence => mModifications.ToArray();

        public bool HasType<T>() where T : ModificationBase
        {
            return mModifications.OfType<T>().Any();
        }

        public T[] GetType<T>() where T : ModificationBase
        {
            return mModifications.OfType<T>().ToArray();
        }

        /// <summary>
        /// False for an empty batch.
        /// </summary>
        public bool CalculationRelevantChanges => mModifications.Any(m => m.CalculationRelevant);
    }
}
