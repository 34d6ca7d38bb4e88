namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// The changes of one model element within a batch; the flags of every edit of that element
    /// are merged into one record.
    /// </summary>
    public abstract class EntityChanged<T> : ModificationBase where T : class
    {
        protected EntityChanged(T target)
        {
            Target = target;
        }

        public T Target { get; }
        public bool Added { get; set; }
        public bool Removed { get; set; }
        public bool UnspecificChange { get; set; }
        public bool NameChanged { get; set; }
    }
}
