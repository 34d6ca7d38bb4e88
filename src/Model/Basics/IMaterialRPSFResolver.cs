/*
 * Declares a per-material source of IRPSFResolver objects by nuclide name and optional density,
 * plus name, path and density.
 */
namespace RALRAREX.Application.Model.Basics
{
    public interface IMaterialRPSFResolver
    {
        string Material { get; }

        string FilePath { get; }

        double RPSFDichte { get; }

        IRPSFResolver GetNuklidRPSFs(string nuklidName, double? dichte = null);
    }
}
