/*
 * A record with no data; CalculationRelevant keeps the base's false.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public class AdaptiveModeChanged : ModificationBase
    {
        public AdaptiveModeChanged(bool adaptive)
        {
        }
    }
}
