/*
 * Declares GetRPSF and TryGetDicke, which DoAdaptiv chains to combine factors across hits.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Basics
{
    public interface IRPSFResolver
    {
        double? TryGetDicke(double RPSF);

        double GetRPSF(double dickeCm);
    }
}
