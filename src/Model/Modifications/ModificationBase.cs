namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// One recorded change of a batch.
    /// </summary>
    public abstract class ModificationBase
    {
        /// <summary>
        /// Whether the change alters dose results.
        /// </summary>
        internal virtual bool CalculationRelevant => false;
    }
}
