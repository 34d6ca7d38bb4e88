using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class BauteilAddedRemoved : ModificationBase, IAddRemoveChange
    {
        /// <summary>
        /// unterbauteil is null when the top-level part itself was added or removed.
        /// </summary>
        public BauteilAddedRemoved(IBauteil bauteil, IUnterbauteil unterbauteil, AddRemove change)
        {
            Bauteil = bauteil;
            Unterbauteil = unterbauteil;
            Change = change;
        }

        public IBauteil Bauteil { get; }
        public IUnterbauteil Unterbauteil { get; }
        public AddRemove Change { get; }

        internal override bool CalculationRelevant => true;
    }
}
