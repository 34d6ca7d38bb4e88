using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class AufpunktPositionChanged : EntityChanged<IAufpunktPosition>
    {
        public AufpunktPositionChanged(IAufpunktPosition target) : base(target)
        {
        }

        /// <summary>
        /// A source position was marked active or inactive for this position.
        /// </summary>
        public bool AktivInaktivChange { get; set; }
    }
}
