/*
 * Precomputes per part what a segment test needs: a bounding sphere around the box centre, the six
 * face quads, and the same data built recursively for sub-parts. A test first rejects by the
 * sphere. It then tries sub-parts in order and falls back to the part's own faces, returning at
 * most one hit.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System.Linq;

namespace RALRAREX.Application.Calculations.Verteilung
{
	public class IntersectionReadyBauteil
	{
		public readonly IBauteilBase Bauteil;
		public readonly Vector SphereCenter;
		public readonly double SphereRadiusSquared;
		public readonly IntersectionReadyBauteil[] Unterbauteile;
		public readonly Quad[] Quads;

		/// <summary>
		/// The squared radius is the squared half-diagonal, so every corner lies on the sphere;
		/// size (2,2,1) gives half (1,1,0.5) and 2.25.
		/// </summary>
		private IntersectionReadyBauteil(IBauteilBase bauteil, IntersectionReadyBauteil[] unterbauteile, Quad[] quads) {
			Bauteil = bauteil;

			Vector halfSize = bauteil.Ausdehnung * .5;
			SphereCenter = bauteil.Position + halfSize;
			SphereRadiusSquared = halfSize.GetSquaredLength();

			Unterbauteile = unterbauteile;
			Quads = quads;
		}

		public static IntersectionReadyBauteil Create(IBauteilBase bauteil, IBauteilPolygonProvider polygonProvider) {
			IntersectionReadyBauteil[] bauteile = null;
			// Stays null when there are no sub-parts; IntersectBauteil checks for that.
			if(bauteil is IBauteil btl && btl.Unterbauteile?.Any() == true) {
				bauteile = btl.Unterbauteile.Select(ubtl => Create(ubtl, polygonProvider)).ToArray();
			}
			return new IntersectionReadyBauteil(bauteil, bauteile, polygonProvider.GetBauteilQuads(bauteil));
		}

		/// <summary>
		/// Returns the first face in quad order that is hit, not the nearest one. Sub-parts are
		/// tested here without a sphere check of their own.
		/// </summary>
		private BauteilHit? GetBauteilHit(ref Line line) {
			var quads = Quads;
			foreach(var quad in quads) {
				var hit = quad.LineIntersects(line.Start, line.Dir, line.Length, out double fx);
				if(hit != null)
					return new BauteilHit(Bauteil, hit.Value, fx);
			}
			return null;
		}
		
		/// <summary>
		/// A readonly struct passed by ref avoids copying the line for each part.
		/// </summary>
		public BauteilHit? IntersectBauteil(ref Line line) {
			if(!line.IntersectsWithBauteilSphere(SphereCenter, SphereRadiusSquared))
				return null;

			if(Unterbauteile != null) {
				foreach(var ubtl in Unterbauteile) {
					var ubtlHit = ubtl.GetBauteilHit(ref line);
					if(ubtlHit != null) return ubtlHit;
				}
			}
			return GetBauteilHit(ref line);
		}
	}
}
