using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichAddedRemoved : ModificationBase, IAddRemoveChange
    {
        public SichtbereichAddedRemoved(ISichtbereich sichtbereich, AddRemove change)
        {
            Sichtbereich = sichtbereich;
            Change = change;
        }

        public ISichtbereich Sichtbereich { get; }
        public AddRemove Change { get; }
    }
}
