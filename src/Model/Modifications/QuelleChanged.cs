using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class QuelleChanged : EntityChanged<IQuelle>
    {
        public QuelleChanged(IQuelle target) : base(target)
        {
        }

        /// <summary>
        /// A position of the source was added, changed or removed.
        /// </summary>
        public bool PositionsChange { get; set; }

        internal override bool CalculationRelevant => Added || Removed || UnspecificChange || PositionsChange;
    }
}
