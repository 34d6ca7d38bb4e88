/*
 * Supplies candidate parts from a fixed set. The box query returns every part regardless of the
 * box. The line query keeps only parts whose bounding sphere, centred on the box and reaching its
 * corners, comes within reach of the segment.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System.Collections.Generic;

namespace RALRAREX.Application.Calculations.Verteilung
{
	public class BauteilFinder : IBauteilFinder
	{
		private readonly IEnumerable<IBauteil> mBauteile;

		public BauteilFinder(IEnumerable<IBauteil> bauteile) {
			mBauteile = bauteile;
		}

		public IEnumerable<IBauteil> FindBauteile(Vector aabbMin, Vector aabbMax) {
			return mBauteile;
		}

		/// <summary>
		/// Runs lazily as an iterator; a zero-length segment yields nothing.
		/// </summary>
		public IEnumerable<IBauteil> FindBauteileInLine(Vector start, Vector end) {
			Vector dir = end - start;
			double length = dir.GetLength();
            if(length == 0) yield break;

            dir *= 1 / length;

			foreach(IBauteil bauteil in mBauteile) {
				Vector halfSize = bauteil.Ausdehnung * .5;
				Vector bauteilCenter = bauteil.Position + halfSize;
				double bauteileRadiusSquared = halfSize.GetSquaredLength();

				Vector dist = bauteilCenter - start;
				double fx = dist.DotProduct(dir);

				// Clamping fx to the segment gives the segment's closest point to the centre, so a
				// centre lying behind start is measured from start itself.
				if(fx < 0)
					fx = 0;
				else if(fx > length) 
					fx = length;

				Vector pointOnLine = start + dir * fx;

				if(((pointOnLine - bauteilCenter).GetSquaredLength() > bauteileRadiusSquared))
					continue;

                yield return bauteil;
			}
		}
	}
}
