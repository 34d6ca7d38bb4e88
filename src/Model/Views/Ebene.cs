/*
 * Lists the three planes a distribution can lie in, read back as IVerteilung.Dimensionen.
 */
namespace RALRAREX.Application.Model.Views
{
    public enum Ebene
    {
        XY, XZ, YZ
    }
}
