/*
 * Turns a part's axis-aligned box, spanning Position to Position plus Ausdehnung, into its six
 * faces, either as quads or as twelve triangles. Both methods build the same eight corners in the
 * same order and use the same vertex order for each face. As a result, quad k covers the same face
 * as triangles 2k and 2k+1.
 */
using System.Collections.Generic;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
	public class BauteilPolygonProvider : IBauteilPolygonProvider
	{
		public Quad[] GetBauteilQuads(IBauteilBase bauteilBase) {
			var quads = new Quad[6];

			// Corners 0 to 3 go round the min-Z plane, and 4 to 7 lie on the max-Z plane; a box at
			// (0,0,0) with size (2,3,4) gives vertex[6] = (2,3,4).
			var vertex = new Vector[8];
			var aabbMin = bauteilBase.Position;
			var aabbMax = bauteilBase.Position + bauteilBase.Ausdehnung;
			vertex[0] = new Vector(aabbMin.X, aabbMin.Y, aabbMin.Z);
			vertex[1] = new Vector(aabbMax.X, aabbMin.Y, aabbMin.Z);
			vertex[2] = new Vector(aabbMax.X, aabbMax.Y, aabbMin.Z);
			vertex[3] = new Vector(aabbMin.X, aabbMax.Y, aabbMin.Z);
			vertex[4] = new Vector(aabbMin.X, aabbMin.Y, aabbMax.Z);
			vertex[5] = new Vector(aabbMin.X, aabbMax.Y, aabbMax.Z);
			vertex[6] = new Vector(aabbMax.X, aabbMax.Y, aabbMax.Z);
			vertex[7] = new Vector(aabbMax.X, aabbMin.Y, aabbMax.Z);

			// Face planes by index: 0 min Z, 1 max X, 2 min X, 3 min Y, 4 max Z, 5 max Y.
			quads[0] = new Quad(vertex[0], vertex[1], vertex[2], vertex[3]);
			quads[1] = new Quad(vertex[1], vertex[7], vertex[6], vertex[2]);
			quads[2] = new Quad(vertex[5], vertex[4], vertex[0], vertex[3]);
			quads[3] = new Quad(vertex[0], vertex[4], vertex[7], vertex[1]);
			quads[4] = new Quad(vertex[4], vertex[5], vertex[6], vertex[7]);
			quads[5] = new Quad(vertex[6], vertex[5], vertex[3], vertex[2]);

			return quads;
		}

		public IEnumerable<Triangle> GetBauteilTriangles(IBauteilBase bauteilBase) {
			// Sized for two triangles per face; the shared index i is advanced by each
			// AddTrianglesForQuad call.
			var triangles = new Triangle[12];

			var vertex = new Vector[8];
			var aabbMin = bauteilBase.Position;
			var aabbMax = bauteilBase.Position + bauteilBase.Ausdehnung;
			vertex[0] = new Vector(aabbMin.X, aabbMin.Y, aabbMin.Z);
			vertex[1] = new Vector(aabbMax.X, aabbMin.Y, aabbMin.Z);
			vertex[2] = new Vector(aabbMax.X, aabbMax.Y, aabbMin.Z);
			vertex[3] = new Vector(aabbMin.X, aabbMax.Y, aabbMin.Z);
			vertex[4] = new Vector(aabbMin.X, aabbMin.Y, aabbMax.Z);
			vertex[5] = new Vector(aabbMin.X, aabbMax.Y, aabbMax.Z);
			vertex[6] = new Vector(aabbMax.X, aabbMax.Y, aabbMax.Z);
			vertex[7] = new Vector(aabbMax.X, aabbMin.Y, aabbMax.Z);

			int i = 0;
			AddTrianglesForQuad(vertex[0], vertex[1], vertex[2], vertex[3], triangles, ref i);
			AddTrianglesForQuad(vertex[1], vertex[7], vertex[6], vertex[2], triangles, ref i);
			AddTrianglesForQuad(vertex[5], vertex[4], vertex[0], vertex[3], triangles, ref i);
			AddTrianglesForQuad(vertex[0], vertex[4], vertex[7], vertex[1], triangles, ref i);
			AddTrianglesForQuad(vertex[4], vertex[5], vertex[6], vertex[7], triangles, ref i);
			AddTrianglesForQuad(vertex[6], vertex[5], vertex[3], vertex[2], triangles, ref i);

			return triangles;
		}

		/// <summary>
		/// Splits the quad along the diagonal p0–p2 into (p0,p1,p2) and (p2,p3,p0), writes them at
		/// startIndex and startIndex+1, and advances startIndex by two, so six calls fill exactly
		/// twelve slots.
		/// </summary>
		private void AddTrianglesForQuad(Vector p0, Vector p1, Vector p2, Vector p3, Triangle[] result, ref int startIndex) {
			result[startIndex++] = new Triangle(p0, p1, p2);
			result[startIndex++] = new Triangle(p2, p3, p0);
		}
	}
}
