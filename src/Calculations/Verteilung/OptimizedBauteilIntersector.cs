/*
 * Builds intersection-ready data for all parts once, so each segment query only constructs a Line
 * and walks the array. Each query appends at most one hit per top-level part.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System.Collections.Generic;
using System.Linq;

namespace RALRAREX.Application.Calculations.Verteilung
{
	public class OptimizedBauteilIntersector : IOptimizedBauteilIntersector
	{
		private readonly IntersectionReadyBauteil[] mBauteile;

		public OptimizedBauteilIntersector(IEnumerable<IBauteil> bauteile, IBauteilPolygonProvider polygonProvider) {
			mBauteile = bauteile.Select(btl => IntersectionReadyBauteil.Create(btl, polygonProvider)).ToArray();
		}

		/// <summary>
		/// Hits are appended to the caller's list in part order, not by distance, and the list is
		/// not cleared first.
		/// </summary>
		public void IntersectBauteileInLine(List<BauteilHit> bauteile, Vector start, Vector end) {
			var line = new Line(start, end);
			for(int i = 0; i < mBauteile.Length; i++) {
				var hit = mBauteile[i].IntersectBauteil(ref line);
				if(hit != null)
					bauteile.Add(hit.Value);
			}
		}
	}
}
