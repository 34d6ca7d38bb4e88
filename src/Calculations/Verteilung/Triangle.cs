/*
 * Stores three vertices and derives a unit normal from them once, in the constructor. That normal
 * decides which side of the triangle a point lies on. The setters are private, so the normal stays
 * consistent with the vertices.
 */
using System;
using RALRAREX.Application.Model.Primitives;
namespace RALRAREX.Application.Calculations.Verteilung
{
    public class Triangle
    {
        public Vector Vertex1 { get; private set; }
        public Vector Vertex2 { get; private set; }
        public Vector Vertex3 { get; private set; }
        public Triangle(Vector vert1, Vector vert2, Vector vert3)
        {
            this.Vertex1 = vert1;
            this.Vertex2 = vert2;
            this.Vertex3 = vert3;
            this.UpdateNormal();
        }
        /// <summary>
        /// Gives index access to the vertices in the order 0, 1, 2; any other index throws.
        /// </summary>
        public Vector this[int index]
        {
            get
            {
                switch (index)
                {
                case 0: return this.Vertex1;
                case 1: return this.Vertex2;
                case 2: return this.Vertex3;
                default: throw new IndexOutOfRangeException();
                }
            }
        }
        public override string ToString()
        {
            return string.Format("{0}   {1}   {2}", this.Vertex1, this.Vertex2, this.Vertex3);
        }
        #region Calculate Triangle Normal

        /**
* Returns the precalculated normal of this triangle.
*/
        public Vector Normal { get; private set; }

        /**
* Caclulates the normal of this triangle.
* @private
*/
        private void UpdateNormal()
        {
            Vector p1 = this.Vertex1;
            Vector p2 = this.Vertex2;
            Vector p3 = this.Vertex3;

            Vector result = new Vector();
            // These are Newell's area-vector sums: for (0,0,0), (1,0,0), (0,1,0) they give
            // (0,0,0.5), which is normalized to (0,0,1), so counter-clockwise order seen from the
            // normal side.
            result.X = 0.5 * ((p1.Y - p2.Y) * (p1.Z + p2.Z) + (p2.Y - p3.Y) * (p2.Z + p3.Z) +
                    (p3.Y - p1.Y) * (p3.Z + p1.Z));
            result.Y = 0.5 * ((p1.Z - p2.Z) * (p1.X + p2.X) + (p2.Z - p3.Z) * (p2.X + p3.X) +
                    (p3.Z - p1.Z) * (p3.X + p1.X));
            result.Z = 0.5 * ((p1.X - p2.X) * (p1.Y + p2.Y) + (p2.X - p3.X) * (p2.Y + p3.Y) +
                    (p3.X - p1.X) * (p3.Y + p1.Y));
            this.Normal = result.Normalize();
        }

        #endregion Calculate Triangle Normal

        #region Calculate Facing

        /**
* Determine whether a point is facing or not facing this triangle
*/
        public bool IsFacing(Vector position)
        {
            // True when the point lies on the side the normal points to: with normal (0,0,1),
            // Vertex1 at the origin and the point (0,0,5), the dot product is -5.
            return this.Normal.DotProduct(this.Vertex1 - position) < 0;
        }

        #endregion Calculate Facing
    }
}
