/*
 * A record naming the view area whose bounds changed; it is not calculation relevant.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichMinMaxChanged : ModificationBase
    {
        public SichtbereichMinMaxChanged(ISichtbereich sichtbereich)
        {
            Sichtbereich = sichtbereich;
        }

        public ISichtbereich Sichtbereich { get; }
    }
}
