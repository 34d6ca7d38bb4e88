/*
 * Named point with X, Y and Z coordinates and its own shielding.
 */
namespace RALRAREX.Application.Model.Views
{
    public interface IPosition
    {
        string Name { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
        IAbschirmung Abschirmung { get; }

    }
}
