/*
 * Change record for one position. Only shielding or coordinate changes make it calculation
 * relevant; adding, removing or renaming alone does not.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class PositionChanged : EntityChanged<IPosition>
    {
        public PositionChanged(IPosition target) : base(target)
        {
        }

        public bool AbschirmungChanged { get; set; }
        public bool KoordinatenChanged { get; set; }

        internal override bool CalculationRelevant => AbschirmungChanged || KoordinatenChanged;
    }
}
