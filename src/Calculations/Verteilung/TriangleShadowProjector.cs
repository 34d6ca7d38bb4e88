using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
    /// <summary>
    /// Projects a triangle to a plane with a light at a specified point, resulting in a polygon.
    /// </summary>
    public class TriangleShadowProjector : ITriangleShadowProjector
    {
        /// <summary>
        /// Plane orientation and the fixed coordinate at which the shadow volume is cut.
        /// </summary>
        private readonly Ebene mEbene;
        private readonly double mEbeneSchnittPunkt;
        /// <summary>
        /// The plane that the triangle has to be clipped to.
        /// </summary>
        public TriangleShadowProjector(PlaneArea plane)
        {
            mEbene = plane.Ebene;
            // The plane lies at the minimum of its fixed dimension, so that coordinate is where
            // shadows land.
            mEbeneSchnittPunkt = plane.Min[plane.FixedDimension];
        }

        public TriangleShadowProjector(Ebene ebene, double ebeneSchnittPunkt)
        {
            mEbene = ebene;
            mEbeneSchnittPunkt = ebeneSchnittPunkt;
        }

        public Polygon Project(Vector lightPosition, Triangle triangle)
        {
            // Triangles not facing the light cast no shadow here; null tells callers to skip them.
            if (!triangle.IsFacing(lightPosition))
            {
                return null;
            }

            // The shadow volume is extended by 1000 units from the light, so planes farther away
            // than that may not be reached.
            ShadowVolume shadow = new ShadowVolume(triangle, lightPosition, 1000);
            return shadow.CollideWithPlane(mEbene, mEbeneSchnittPunkt);
        }
    }
}
