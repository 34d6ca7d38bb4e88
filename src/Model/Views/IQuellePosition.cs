/*
 * Places a source at a position, with a stay time and an offset time in minutes and its own
 * shielding.
 */
namespace RALRAREX.Application.Model.Views
{
    public interface IQuellePosition
    {
        IPosition Position { get; }
        IQuelle Quelle { get; }

        double AufenthaltszeitMin { get; }
        double VersatzzeitMin { get; }
        IAbschirmung Abschirmung { get; }
    }
}
