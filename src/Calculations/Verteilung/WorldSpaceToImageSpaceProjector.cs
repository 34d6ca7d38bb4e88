/*
 * Converts between world points on an axis-aligned plane rectangle and integer pixel coordinates
 * of a width by height grid. The constructor picks a delegate pair for the plane that drops the
 * fixed axis or puts it back as zero. It also derives the world units per pixel from the
 * rectangle's extent. Project subtracts the minimum corner, divides by that step and truncates.
 * Unproject multiplies back and adds the minimum corner, which also restores the fixed coordinate.
 */
using System;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
    /// <summary>
    /// Projects a 3D point from world space into another plane using a specified <see cref="Ebene"/>.
    /// </summary>
    public class WorldSpaceToImageSpaceProjector
    {
        private readonly int mHeight;
        private readonly int mWidth;

        /// <summary>
        /// Drops the plane's fixed axis, putting the two in-plane coordinates into X and Y.
        /// </summary>
        private readonly Func<Vector, Vector> mProject;
        /// <summary>
        /// Inverse of mProject with zero on the fixed axis; Unproject adds mMin to supply that
        /// coordinate.
        /// </summary>
        private readonly Func<double, double, Vector> mUnproject;

        private readonly Vector mMin;
        private readonly Vector mMax;
        /// <summary>
        /// World units per pixel along the image X and Y axes.
        /// </summary>
        private readonly double mStepsX;
        private readonly double mStepsY;

        /// <param name="width">The width of the image in pixels.</param>
        /// <param name="height">The height of the image in pixels.</param>
        public WorldSpaceToImageSpaceProjector(PlaneArea plane, int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width", string.Format("Must be greater than zero, but was {0}.", width));
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height", string.Format("Must be greater than zero, but was {0}.", height));
            }

            mWidth = width;
            mHeight = height;

            mMin = plane.Min;
            mMax = plane.Max;

            if (plane.Ebene == Ebene.XY)
            {
                mProject = XYPlaneToImage;
                mUnproject = ImageToXYPlane;
            }
            else if (plane.Ebene == Ebene.XZ)
            {
                mProject = XZPlaneToImage;
                mUnproject = ImageToXZPlane;
            }
            else if (plane.Ebene == Ebene.YZ)
            {
                mProject = YZPlaneToImage;
                mUnproject = ImageToYZPlane;
            }
            else
            {
                // Any other Ebene value has no axis mapping.
                throw new InvalidOperationException();
            }

            Vector twoD1 = mProject(plane.Max);
            Vector twoD2 = mProject(plane.Min);

            // Pixel spacing uses count minus one, so the minimum maps to pixel 0 and the maximum
            // to the last pixel; a size of 1 spans the whole extent with its one pixel.
            mStepsX = (twoD1.X - twoD2.X) / Math.Max(width - 1, 1);
            mStepsY = (twoD1.Y - twoD2.Y) / Math.Max(height - 1, 1);
        }

        private static Vector XYPlaneToImage(Vector v)
        {
            return new Vector(v.X, v.Y, 0);
        }

        private static Vector XZPlaneToImage(Vector v)
        {
            return new Vector(v.X, v.Z, 0);
        }

        private static Vector YZPlaneToImage(Vector v)
        {
            return new Vector(v.Y, v.Z, 0);
        }

        private static Vector ImageToXYPlane(double x, double y)
        {
            return new Vector(x, y, 0);
        }

        private static Vector ImageToXZPlane(double x, double y)
        {
            return new Vector(x, 0, y);
        }

        private static Vector ImageToYZPlane(double x, double y)
        {
            return new Vector(0, x, y);
        }

        /// <summary>
        /// Example on an XZ plane from (0,2,0) to (10,2,5) with an 11 by 6 grid: both steps are 1,
        /// and (3.7,2,4.2) becomes pixel (3,4). Truncation toward zero also maps -0.5 to 0.
        /// </summary>
        public Vector Project(Vector point)
        {
            Vector twoD1 = mProject(point - mMin);
            return new Vector((int)(twoD1.X / mStepsX), (int)(twoD1.Y / mStepsY), 0);
        }

        /// <summary>
        /// Projects each vertex in order, so the result keeps the same vertex count.
        /// </summary>
        public Polygon Project(Polygon polygon)
        {
            var vertices = new Vector[polygon.VertexCount];
            for (int i = 0; i < polygon.VertexCount; i++)
            {
                vertices[i] = Project(polygon[i]);
            }
            return new Polygon(vertices);
        }

        /// <summary>
        /// Returns the world point at the pixel's grid position; continuing the example, (3,4)
        /// gives (3,2,4).
        /// </summary>
        public Vector Unproject(int x, int y)
        {
            return mUnproject(x * mStepsX, y * mStepsY) + mMin;
        }
    }
}
