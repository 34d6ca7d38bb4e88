/*
 * A record that a view area was added or removed; it is not calculation relevant.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichAddedRemoved : ModificationBase
    {
        public SichtbereichAddedRemoved(ISichtbereich sichtbereich, AddRemove change)
        {
        }
    }
}
