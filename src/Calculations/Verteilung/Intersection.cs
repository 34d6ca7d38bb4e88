/*
 * Intersects the line through two points with an axis-aligned plane. The coordinate fixed by the
 * plane yields a parameter fx by linear interpolation, and the other two coordinates are
 * interpolated with that same fx. fx is not limited to 0..1, so points outside the segment are
 * returned too.
 */
using System;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
	static class Intersection
	{
		/// <summary>
		/// Solves a + fx·(b − a) = target; for example a=2, b=6, target=3 gives fx=0.25. When a
		/// equals b the line is parallel to the plane, and it succeeds with fx 0 only if it lies in
		/// the plane.
		/// </summary>
		static bool TryGetFx(double a, double b, double target, out double fx) {
			double dif = b - a;
			if(dif == 0) {
				fx = 0;
				return a == target;
			}
			else {
				fx = (target - a) / dif;
				return true;
			}
		}

		/// <summary>
		/// Ebene names the plane by its two free axes, so YZ fixes X at schnittEbenePosition; any
		/// other value throws.
		/// </summary>
		public static Vector? TryIntersect(Vector first, Vector second, Ebene schnittEbene, double schnittEbenePosition, out double fx) {
			Vector hit = new Vector();
			if(schnittEbene == Ebene.YZ) {
				if(!TryGetFx(first.X, second.X, schnittEbenePosition, out fx)) return null;
				hit.X = schnittEbenePosition;
				hit.Y = first.Y + fx * (second.Y - first.Y);
				hit.Z = first.Z + fx * (second.Z - first.Z);
			}
			else if(schnittEbene == Ebene.XZ) {
				if(!TryGetFx(first.Y, second.Y, schnittEbenePosition, out fx)) return null;
				hit.Y = schnittEbenePosition;
				hit.X = first.X + fx * (second.X - first.X);
				hit.Z = first.Z + fx * (second.Z - first.Z);
			}
			else if(schnittEbene == Ebene.XY) {
				if(!TryGetFx(first.Z, second.Z, schnittEbenePosition, out fx)) return null;
				hit.Z = schnittEbenePosition;
				hit.X = first.X + fx * (second.X - first.X);
				hit.Y = first.Y + fx * (second.Y - first.Y);
			}
			else {
				throw new InvalidOperationException();
			}
			return hit;
		}
	}
}
