using System;
using System.Collections.Generic;

namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// Records the changes of the current batch; Finish publishes them as one sequence and starts
    /// the next batch.
    /// </summary>
    public class ModificationCollector
    {
        private List<ModificationBase> mModifications = new List<ModificationBase>();
        /// <summary>
        /// The records made by Modify, by record type and target, so that the flags of one target
        /// merge into one record per batch.
        /// </summary>
        private Dictionary<Tuple<Type, object>, ModificationBase> mEntityRecords = new Dictionary<Tuple<Type, object>, ModificationBase>();

        public ModificationCollector(object owner)
        {
        }

        public event ApplyModifications ModificationFinished;

        public int ModificationsCount => mModifications.Count;

        public void Add(ModificationBase modification)
        {
            mModifications.Add(modification);
        }

        public T Modify<T>(object target) where T : ModificationBase
        {
            var key = Tuple.Create(typeof(T), target);
            if (!mEntityRecords.TryGetValue(key, out ModificationBase record))
            {
                record = (T)Activator.CreateInstance(typeof(T), new[] { target });
                mEntityRecords.Add(key, record);
                mModifications.Add(record);
            }
            return (T)record;
        }

        /// <summary>
        /// The current batch; records added later are seen through it until Finish.
        /// </summary>
        public IModificationSequence GetSequence()
        {
            return new ModificationSequence(mModifications);
        }

        public void Finish()
        {
            var sequence = new ModificationSequence(mModifications);
            mModifications = new List<ModificationBase>();
            mEntityRecords = new Dictionary<Tuple<Type, object>, ModificationBase>();
            ModificationFinished?.Invoke(sequence);
        }
    }
}
