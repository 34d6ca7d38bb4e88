/*
 * Represents a four-vertex planar face. Its unit normal is taken from the first three vertices
 * with the same Newell sums Polygon uses, and the fourth vertex is not checked against that plane.
 * LineIntersects casts a segment from an origin along a direction up to a length. When the plane
 * hit lies inside all four edges, it returns the hit point and the line parameter. IsFacing and
 * the indexer 0–3 give side tests and ordered access to the corners.
 */
using System;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public class Quad
    {
        public Vector Vertex1 { get; private set; }
        public Vector Vertex2 { get; private set; }
        public Vector Vertex3 { get; private set; }
        public Vector Vertex4 { get; private set; }

        public Quad(Vector vert1, Vector vert2, Vector vert3, Vector vert4)
        {
            Vertex1 = vert1;
            Vertex2 = vert2;
            Vertex3 = vert3;
            Vertex4 = vert4;

            UpdateNormal();
        }

        public Vector this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Vertex1;
                    case 1:
                        return Vertex2;
                    case 2:
                        return Vertex3;
                    case 3:
                        return Vertex4;
                    default:
                        // Only indices 0 to 3 exist.
                        throw new IndexOutOfRangeException();
                }
            }
        }

        public override string ToString()
        {
            return $"{Vertex1}   {Vertex2}   {Vertex3}   {Vertex4}";
        }

        public Vector Normal { get; private set; }

        private void UpdateNormal()
        {
            Vector v1 = Vertex1, v2 = Vertex2, v3 = Vertex3;

            // These are the same sums as Polygon.UpdateNormal; the float literal is widened to
            // double when mixed with the coordinates.
            var normalX = 0.5f * ((v1.Y - v2.Y) * (v1.Z + v2.Z) + (v2.Y - v3.Y) * (v2.Z + v3.Z) + (v3.Y - v1.Y) * (v3.Z + v1.Z));
            var normalY = 0.5f * ((v1.Z - v2.Z) * (v1.X + v2.X) + (v2.Z - v3.Z) * (v2.X + v3.X) + (v3.Z - v1.Z) * (v3.X + v1.X));
            var normalZ = 0.5f * ((v1.X - v2.X) * (v1.Y + v2.Y) + (v2.X - v3.X) * (v2.Y + v3.Y) + (v3.X - v1.X) * (v3.Y + v1.Y));
            Normal = new Vector(normalX, normalY, normalZ).Normalize();
        }

        public bool IsFacing(Vector position)
        {
            Vector fromPoly = Vertex1 - position;
            return this.Normal.DotProduct(fromPoly) < 0;
        }

        /// <summary>
        /// fx stays 0 on a miss and is set to sN on a hit, which is the distance in multiples of
        /// direction's length; with a unit direction it is the plain distance.
        /// </summary>
        public Vector? LineIntersects(Vector origin, Vector direction, double length, out double fx)
        {
            Vector normal = this.Normal;
            fx = 0;

            //This algorithm is based on: COHEN, E, et al: "A Minimalist Approach to Interactive Ray Tracing". 
            //Advanced Topics on Interactive Ray Tracing (SIGGraph Course Notes 36), 2010.

            double dN = normal.DotProduct(direction);
            // Double.Epsilon is the smallest positive double, so only an exactly zero or subnormal
            // product counts as parallel here.
            if (Math.Abs(dN) < Double.Epsilon)
            {
                //no intersection
                return null;
            }

            // Solves normal·(origin + s·direction − Vertex1) = 0 for s. Example: normal (0,0,1),
            // Vertex1 at z=0, origin at z=5, direction (0,0,-1) gives dN=-1, a numerator of -5,
            // and so sN=5.
            double sN = normal.DotProduct(Vertex1 - origin) / dN;
            // Hits behind the origin or past length are rejected; a hit exactly at length is still
            // accepted.
            if (sN < 0 || sN > length)
            {
                //no intersection as the direction vector has to flow into the polygon
                return null;
            }

            var result = origin + direction * sN;

            // Tests edges V1→V2, V2→V3, V3→V4 and V4→V1 in turn. The corners must be convex and
            // run counter-clockwise around the normal, or inside points are rejected. Points
            // exactly on an edge give 0 and pass.
            if (IsOnRightSide(normal, Vertex2, Vertex1, result))
            {
                //Kollision nicht im Polygon
                return null;
            }
            if (IsOnRightSide(normal, Vertex3, Vertex2, result))
            {
                //Kollision nicht im Polygon
                return null;
            }
            if (IsOnRightSide(normal, Vertex4, Vertex3, result))
            {
                //Kollision nicht im Polygon
                return null;
            }
            if (IsOnRightSide(normal, Vertex1, Vertex4, result))
            {
                //Kollision nicht im Polygon
                return null;
            }

            fx = sN;
            return result;
        }

        /// <summary>
        /// True when (v1 − v0) × (p − v1) points along the normal. Example, unit square
        /// counter-clockwise with normal +Z and the call (V2,V1): p=(0.5,0.5) gives z −0.5, so it
        /// is inside; p=(0.5,−1) gives z 1, so it is outside.
        /// </summary>
        private static bool IsOnRightSide(Vector normal, Vector v0, Vector v1, Vector p)
        {
            var edge = v1 - v0;
            var vp0 = p - v1;
            var dot = normal.DotProduct(edge.CrossProduct(vp0));
            return dot > 0;
        }
    }
}
