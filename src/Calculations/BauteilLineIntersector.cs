/*
 * Intersects a straight segment with parts in two stages. The finder first picks candidates whose
 * bounding sphere the segment touches. Then each candidate's six box faces from the polygon
 * provider are tested, and at most one hit per candidate is collected. Sub-parts are checked
 * before the part itself, and the first sub-part with any face hit stands in for its parent.
 */
using System.Collections.Generic;
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations
{
    /// <summary>
    /// One part struck by a segment: the part, the point where it was hit, and Fx, the position
    /// along the line that the face test reported and by which hits are ranked for nearness.
    /// </summary>
    public readonly struct BauteilHit
    {
        public readonly IBauteilBase Bauteil;
        public readonly Vector Hit;
        public readonly double Fx;

        public BauteilHit(IBauteilBase bauteil, Vector hit, double fx) 
        {
            Bauteil = bauteil;
            Hit = hit;
            Fx = fx;
        }
    }

	class BauteilLineIntersector : IBauteilLineIntersector
	{
		private readonly IBauteilFinder mBauteilFinder;
		private readonly IBauteilPolygonProvider mPolygonProvider;

		public BauteilLineIntersector(IBauteilFinder finder, IBauteilPolygonProvider polygonProvider) {
			mBauteilFinder = finder;
			mPolygonProvider = polygonProvider;
		}
		
		/// <summary>
		/// Keeps the face hit with the smallest Fx, so the result does not depend on quad order;
		/// returns null when no face is crossed within length.
		/// </summary>
		private BauteilHit? GetBauteilHit(IBauteilBase bauteil, Vector start, Vector direction, double length) {
			var quads = mPolygonProvider.GetBauteilQuads(bauteil);
			BauteilHit? nearest = null;
			foreach(var quad in quads) {
				// The nearest face hit is where the line enters the part, whatever the quad order.
				var hit = quad.LineIntersects(start, direction, length, out double fx);
				if(hit != null && (nearest == null || fx < nearest.Value.Fx))
					nearest = new BauteilHit(bauteil, hit.Value, fx);
			}
			return nearest;
		}

		public System.Collections.Generic.ICollection<BauteilHit> Intersect(Vector start, Vector end) {
			var bauteile = new List<BauteilHit>();
			Intersect(start, end, bauteile);
			return bauteile;
		}

		/// <summary>
		/// Appends to the caller's list instead of replacing it, so hits from several segments can
		/// be gathered; the appended hits follow the finder's order and are not sorted.
		/// </summary>
		public void Intersect(Vector start, Vector end, List<BauteilHit> bauteile) {
			Vector dir = end - start;
			double length = dir.GetLength();
			// Scales dir to unit length; the original length is kept separately and bounds every
			// face test.
			dir *= 1.0/length;

			foreach(var bauteil in mBauteilFinder.FindBauteileInLine(start, end)) {
				var hit = IntersectBauteil(bauteil, start, dir, length);
				if(hit != null)
					bauteile.Add(hit.Value);
			}
		}

		/// <summary>
		/// Returns the first sub-part, in collection order, that has any hit. The parent's own
		/// faces are tested only when no sub-part is hit, so a parent never appears alongside one
		/// of its sub-parts.
		/// </summary>
		private BauteilHit? IntersectBauteil(IBauteil bauteil, Vector start, Vector direction, double length) {
			if(bauteil.Unterbauteile != null) {
				foreach(var ubtl in bauteil.Unterbauteile) {
                    var ubtlHit = GetBauteilHit(ubtl, start, direction, length);
                    if (ubtlHit != null) return ubtlHit;
				}
			}
			return GetBauteilHit(bauteil, start, direction, length);
		}
		
	}
}
