/*
 * A record that a view area was renamed; it is not calculation relevant.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichNameChanged : ModificationBase
    {
        public SichtbereichNameChanged(ISichtbereich sichtbereich)
        {
        }
    }
}
