/*
 * Change record for one Aufpunkt; it keeps the base's CalculationRelevant of false.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public class AufpunktChanged : EntityChanged<IAufpunkt>
    {
        public AufpunktChanged(IAufpunkt target) : base(target)
        {
        }
    }
}
