using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Calculations.Verteilung
{
	/// <summary>
	/// A segment stored as start, unit direction and length, with a test for whether it passes
	/// within a sphere. A zero-length segment keeps a zero direction and never reports a sphere
	/// hit.
	/// </summary>
	public readonly struct Line
	{
		public readonly Vector Start, Dir;
		public readonly double Length;

		public Line(Vector start, Vector end) {
			Start = start;
			Dir = end - start;
			Length = Dir.GetLength();
			if(Length > 0)
				Dir *= 1 / Length;
		}

		public bool IntersectsWithBauteilSphere(Vector sphereCenter, double sphereRadiusSquared) {
			if(Length == 0)
				return false;

			Vector dist = sphereCenter - Start;
			// Projecting the centre and clamping to [0, Length] gives the segment's closest point
			// to it; comparing squared distances avoids a square root.
			double fx = dist.DotProduct(Dir);

			if(fx < 0) fx = 0;
			else if(fx > Length) fx = Length;

			Vector pointOnLine = Start + Dir * fx;

			return (pointOnLine - sphereCenter).GetSquaredLength() <= sphereRadiusSquared;
		}
	}
}
