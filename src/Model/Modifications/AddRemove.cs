namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// Whether an element was added to or removed from the model.
    /// </summary>
    public enum AddRemove
    {
        /// <summary>
        /// The element was added.
        /// </summary>
        Added,
        /// <summary>
        /// The element was removed.
        /// </summary>
        Removed
    }
}
