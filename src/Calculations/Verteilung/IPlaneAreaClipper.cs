/*
 * Declares clipping of a Polygon; RenderData skips a triangle when the result is null.
 */
namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface IPlaneAreaClipper
    {
        Polygon Clip(Polygon polygon);
    }
}
