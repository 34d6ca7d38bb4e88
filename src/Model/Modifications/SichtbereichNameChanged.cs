using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichNameChanged : ModificationBase
    {
        public SichtbereichNameChanged(ISichtbereich sichtbereich)
        {
            Sichtbereich = sichtbereich;
        }

        public ISichtbereich Sichtbereich { get; }
    }
}
