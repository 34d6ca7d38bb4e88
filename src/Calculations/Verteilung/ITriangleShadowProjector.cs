/*
 * Declares projecting a Triangle from a light position into a Polygon.
 */
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface ITriangleShadowProjector
    {
        Polygon Project(Vector lightPosition, Triangle triangle);
    }
}
