/*
 * Holds the vertices of a planar polygon and computes a unit normal once at construction, using
 * the first three vertices. Construction throws when there are fewer than three vertices.
 * Enumeration yields the vertices in order, and IsFacing tells on which side of the polygon's
 * plane a point lies.
 */
namespace RALRAREX.Application.Calculations.Verteilung
{
    using System.Collections.Generic;
    using RALRAREX.Application.Model.Primitives;
    using System;
    using System.Linq;
    using System.Text;

    public class Polygon : IEnumerable<Vector>
    {
        private readonly Vector[] mVertices;

        /// <summary>
        /// ToArray builds a new array from the sequence, which the other constructor then keeps.
        /// </summary>
        public Polygon(IEnumerable<Vector> vertices):
            this(vertices.ToArray())
        {
        }

        public Polygon(params Vector[] vertices)
        {
            mVertices = vertices;
            UpdateNormal();
        }

        public int VertexCount => mVertices.Length;

        public Vector this[int index] => mVertices[index];

        public Vector Normal { get; private set; }

        public IEnumerator<Vector> GetEnumerator()
        {
            return ((IEnumerable<Vector>)mVertices).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void UpdateNormal()
        {
            // Three points are the least needed to span a plane for the normal.
            if (mVertices.Length < 3)
            {
                throw new ArgumentException(string.Format("Ein Polygon muss mindestens 3 Vertices haben (es sind nur {0}).", mVertices.Length));
            }

            var v1 = mVertices[0];
            var v2 = mVertices[1];
            var v3 = mVertices[2];

            // Applies Newell's sums to the triangle of the first three vertices; the 0.5 factor
            // drops out in Normalize. Example, (0,0,0),(1,0,0),(0,1,0): X and Y are 0, Z is 0.5,
            // giving (0,0,1). A counter-clockwise order seen from +Z therefore gives +Z.
            var normalX = 0.5 * ((v1.Y - v2.Y) * (v1.Z + v2.Z) + (v2.Y - v3.Y) * (v2.Z + v3.Z) + (v3.Y - v1.Y) * (v3.Z + v1.Z));
            var normalY = 0.5 * ((v1.Z - v2.Z) * (v1.X + v2.X) + (v2.Z - v3.Z) * (v2.X + v3.X) + (v3.Z - v1.Z) * (v3.X + v1.X));
            var normalZ = 0.5 * ((v1.X - v2.X) * (v1.Y + v2.Y) + (v2.X - v3.X) * (v2.Y + v3.Y) + (v3.X - v1.X) * (v3.Y + v1.Y));
            Normal = new Vector(normalX, normalY, normalZ).Normalize();
        }

        /// <summary>
        /// True when the position lies on the side the normal points to. Example: normal (0,0,1),
        /// first vertex at the origin, position (0,0,5) gives fromPoly (0,0,-5) and a dot of -5, so
        /// the result is true. A point on the plane gives 0 and so false.
        /// </summary>
        public bool IsFacing(Vector position)
        {
            Vector fromPoly = mVertices[0] - position;
            return this.Normal.DotProduct(fromPoly) < 0;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var vertex in mVertices)
            {
                sb.AppendLine(vertex.ToString());
            }
            return sb.ToString();
        }
    }
}
