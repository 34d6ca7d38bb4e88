/*
 * Represents a segment between two points that belongs to a polygon. Its difference vector and min
 * and max vectors are computed once at construction; the setters are private, so these cached
 * values stay in step with Start and Ende.
 */
using RALRAREX.Application.Model.Primitives;
using System.Linq;

namespace RALRAREX.Application.Calculations.Verteilung
{
	class Edge 
	{
		public Vector Start { get; private set; }
		public Vector Ende { get; private set; }
		public Polygon Parent { get; private set; }

		public Vector Diff { get; private set; }
		public Vector Min { get; private set; }
		public Vector Max { get; private set; }

		private void UpdateValues() {
			Min = Vector.Min(Start, Ende);
			Max = Vector.Max(Start, Ende);
			Diff = Ende - Start;
		}

		public Edge(Vector start, Vector ende, Polygon parent) {
			Start = start;
			Ende = ende;
			Parent = parent;
			UpdateValues();
		}
	}
}
