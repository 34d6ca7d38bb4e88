/*
 * Change record for one source position; every such record, even a rename, makes its batch
 * calculation relevant.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class QuellePositionChanged : EntityChanged<IQuellePosition>
    {
        public QuellePositionChanged(IQuellePosition target) : base(target)
        {
        }

        internal override bool CalculationRelevant => true;
    }
}
