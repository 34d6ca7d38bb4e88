/*
 * Read-only view of a distribution: the placement, plane, extents, resolution and parameters set
 * through IVerteilungModification, plus the computed float data with its width, the calculation
 * status, progress and visibility.
 */
namespace RALRAREX.Application.Model.Views
{
    public interface IVerteilung
    {
        string Name { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
        double Dim1 { get; }
        double Dim2 { get; }
        double Aufloesung { get; }
        bool Raumkorrektur { get; }
        int Zeit { get; }
        Ebene Dimensionen { get; }

        int DatenWidth { get; }
        float[] Daten { get; }
        VerteilungStatus Status { get; }
        double Progress { get; }
        bool Visible { get; }
        bool Adaptiv { get; }
    }
}
