/*
 * Clips a polygon against an axis-aligned box given by a min and a max corner, in the
 * Sutherland–Hodgman manner. Each axis is clipped first against its min plane and then against its
 * max plane, and two vertex lists are swapped between passes so that each pass reads the output of
 * the one before. An axis where min equals max is not clipped. On such an axis, when sanity checks
 * are on, every input vertex must lie exactly on that coordinate. Clip returns null as soon as a
 * pass leaves no vertices, and otherwise returns a new Polygon built from the surviving vertices.
 */
namespace RALRAREX.Application.Calculations.Verteilung
{
    using System;
    using System.Collections.Generic;
    using RALRAREX.Application.Model.Views;
    using RALRAREX.Application.Model.Primitives;

    public class PlaneAreaClipper : IPlaneAreaClipper
    {
        private readonly Vector mMin;
        private readonly Vector mMax;
        private readonly bool mSanityChecks;

        public PlaneAreaClipper(Vector min, Vector max, bool sanityChecks):
            this(new PlaneArea(min, max), sanityChecks)
        {
        }

        public PlaneAreaClipper(PlaneArea plane, bool sanityChecks)
        {
            this.mMin = plane.Min;
            this.mMax = plane.Max;
            this.mSanityChecks = sanityChecks;
        }

        /// <summary>
        /// Walks each edge from the previous vertex (comparisonVertex) to the current one, starting
        /// with the last vertex so that the closing edge is included. If both ends are inside, it
        /// adds the current vertex; if the edge goes outside to inside, it adds the crossing and
        /// then the current vertex; if it goes inside to outside, it adds only the crossing; if
        /// both are outside, it adds nothing. Example, square (0,0),(2,0),(2,2),(0,2) with x&gt;=1:
        /// this yields (1,0),(2,0),(2,2),(1,2).
        /// </summary>
        private void ClipBoundary(List<Vector> polygonVertices, List<Vector> resultVertices, Ebene schnittEbene, double schnittPosition, Predicate<Vector> insideClipBoundary)
        {
            // The target list is reused from an earlier pass, so it has to be emptied first.
            resultVertices.Clear();
            // Needs at least one vertex; the first pass gets at least three from the Polygon, and
            // later passes run only after a non-empty result.
            Vector comparisonVertex = polygonVertices[polygonVertices.Count - 1];
            for (int currentIndex = 0; currentIndex < polygonVertices.Count; currentIndex++)
            {
                Vector currentVertex = polygonVertices[currentIndex];

                if (insideClipBoundary(currentVertex))
                {
                    if (insideClipBoundary(comparisonVertex))
                    {
                        /// weder current (aktueller Vertex) noch 
                        /// comparison(vorangegangender Vertex) schneiden
                        /// die Clip-Boundary == füge current der 
                        /// result-Vertices-Liste hinzu.
                        resultVertices.Add(currentVertex);
                    }
                    else
                    {
                        /// current schneidet die Clip-Boundary
                        double fx;
                        Vector? intersection = Intersection.TryIntersect(comparisonVertex, currentVertex, schnittEbene, schnittPosition, out fx);
                        resultVertices.Add(intersection.Value);
                        resultVertices.Add(currentVertex);
                    }
                }
                else if (insideClipBoundary(comparisonVertex))
                {
                    /// nur comparison schneidet die Clip-Boundary
                    double fx;
                    Vector? intersection = Intersection.TryIntersect(comparisonVertex, currentVertex, schnittEbene, schnittPosition, out fx);
                    resultVertices.Add(intersection.Value);
                }
                comparisonVertex = currentVertex;
            }
        }

        /// <summary>
        /// Exchanges the two references so that the last output becomes the next input, and the old
        /// input list is reused as the next target instead of allocating a new one.
        /// </summary>
        private static void Swap(ref List<Vector> current, ref List<Vector> next)
        {
            List<Vector> tmp = current;
            current = next;
            next = tmp;
        }

        /// <summary>
        /// Compares with exact double equality and throws on the first vertex whose coordinate
        /// differs.
        /// </summary>
        private static void VerifySameDimensionValue(Polygon polygon, Func<Vector, double> dimensionGetter, double expectedValue)
        {
            foreach (Vector polyVec in polygon)
            {
                if (expectedValue != dimensionGetter(polyVec))
                {
                    throw new System.ArgumentException(string.Format("Polygoneckpunkte sollten in einer Dimension alle den gleichen Wert {0} haben.", expectedValue));
                }
            }
        }

        public Polygon Clip(Polygon polygon)
        {
            // This is only a starting capacity; the lists grow if a pass adds more vertices.
            var results = new List<Vector>(polygon.VertexCount + 2);
            var target = new List<Vector>(polygon.VertexCount + 2);

            /* Initialize */
            results.AddRange(polygon);

            /* Clip min/max X-Boundaries */
            if (mMin.X != mMax.X)
            {
                ClipBoundary(results, target, Ebene.YZ, mMin.X, (Vector v) => { return v.X >= mMin.X; });
                if (target.Count == 0)
                {
                    // Every vertex lay below the min X plane, so nothing of the polygon is inside
                    // the box.
                    return null;
                }
                Swap(ref results, ref target);

                ClipBoundary(results, target, Ebene.YZ, mMax.X, (Vector v) => { return v.X <= mMax.X; });
                if (target.Count == 0)
                {
                    return null;
                }
                Swap(ref results, ref target);
            }
            else if (mSanityChecks)
            {
                // The box is flat in X, so the X pass is skipped and the input polygon is required
                // to lie in that plane.
                VerifySameDimensionValue(polygon, (Vector v) => { return v.X; }, mMin.X);
            }

            /* Clip min/max Y-Boundaries */
            if (mMin.Y != mMax.Y)
            {
                ClipBoundary(results, target, Ebene.XZ, mMin.Y, (Vector v) => { return v.Y >= mMin.Y; });
                if (target.Count == 0)
                {
                    return null;
                }
                Swap(ref results, ref target);

                ClipBoundary(results, target, Ebene.XZ, mMax.Y, (Vector v) => { return v.Y <= mMax.Y; });
                if (target.Count == 0)
                {
                    return null;
                }
                Swap(ref results, ref target);
            }
            else if (mSanityChecks)
            {
                VerifySameDimensionValue(polygon, (Vector v) => { return v.Y; }, mMin.Y);
            }

            /* Clip min/max Z-Boundaries */
            if (mMin.Z != mMax.Z)
            {
                ClipBoundary(results, target, Ebene.XY, mMin.Z, (Vector v) => { return v.Z >= mMin.Z; });
                if (target.Count == 0)
                {
                    return null;
                }
                Swap(ref results, ref target);

                ClipBoundary(results, target, Ebene.XY, mMax.Z, (Vector v) => { return v.Z <= mMax.Z; });
                if (target.Count == 0)
                {
                    return null;
                }
                Swap(ref results, ref target);
            }
            else if (mSanityChecks)
            {
                VerifySameDimensionValue(polygon, (Vector v) => { return v.Z; }, mMin.Z);
            }

            // The result keeps the input's winding order, since each pass emits vertices in edge
            // order.
            return new Polygon(results);
        }
    }
}
