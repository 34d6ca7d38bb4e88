/*
 * Intersects a segment with parts through the Ogre scene graph rather than with its own geometry.
 * A ray query, limited to the part mask bit and sorted by distance, yields movables whose
 * UserObject is a part, and each one becomes a hit. The ray direction is the unnormalized end
 * minus start, so a distance of 1.0 marks the segment's end. Afterwards, parents of any hit
 * sub-part are removed so that only the sub-part is reported.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using Mogre;
using System.Collections.Generic;

namespace RALRAREX.Application.Calculations
{
	class BauteilLineIntersectorOgre : IBauteilLineIntersector
	{
		private readonly SceneManager mSceneManager;
		private readonly uint bauteilQueryMaskBit;

		public BauteilLineIntersectorOgre(SceneManager sceneManager, uint bauteilQueryMaskBit) {
			mSceneManager = sceneManager;
			this.bauteilQueryMaskBit = bauteilQueryMaskBit;
		}

		/// <summary>
		/// A new query is created on every call; the caller destroys it.
		/// </summary>
		private RaySceneQuery GetEmptySceneQuery() {
			var query = mSceneManager.CreateRayQuery(new Ray());
			query.QueryMask = bauteilQueryMaskBit;
			query.SetSortByDistance(true);
			return query;
		}

		/// <summary>
		/// Drops every parent of a hit sub-part. For example, hits on part P and on its sub-part U
		/// keep only U; the HashSet lets the removal run in a single pass over the list.
		/// </summary>
		private static void FilterBauteile(List<BauteilHit> bauteile) {
			var bauteileToRemove = new HashSet<IBauteilBase>();
			foreach(var hit in bauteile) {
				if(hit.Bauteil is IUnterbauteil ubtl) {
					bauteileToRemove.Add(ubtl.Parent);
				}
			}

			if(bauteileToRemove.Count > 0)
				bauteile.RemoveAll(hit => bauteileToRemove.Contains(hit.Bauteil));
		}

		private static List<BauteilHit> GetBauteileBetween(RaySceneQuery sceneQuery, Vector3 srcPos, Vector3 destPos) {
			var ray = new Ray(srcPos, destPos - srcPos);
			return GetBauteileBetween(sceneQuery, ray, 1.0);
		}

		public static List<BauteilHit> GetBauteileBetween(RaySceneQuery sceneQuery, Ray ray, double maxDistance) {
			var bauteile = new List<BauteilHit>();
			sceneQuery.Ray = ray;

			RaySceneQueryResult result = sceneQuery.Execute();

			for(int i = 0; i < result.Count; i++) {
				var moResult = result[i];
				if(moResult.movable.UserObject is IBauteilBase bauteil) {
					// Results come sorted by distance, so the first part beyond maxDistance ends
					// the loop, while non-part movables are skipped without ending it; the negated
					// comparison also treats a NaN distance as beyond.
					if(!(moResult.distance <= maxDistance)) break;

					Vector3 hit = ray.Origin + ray.Direction * moResult.distance;
					bauteile.Add(new BauteilHit(bauteil, new Vector(hit.x, hit.y, hit.z), moResult.distance));
				}
			}

			return bauteile;
		}

		public System.Collections.Generic.ICollection<BauteilHit> Intersect(Vector p1, Vector p2) {
			var query = GetEmptySceneQuery();
			var bauteile = GetBauteileBetween(query, new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z), new Vector3((float)p2.X, (float)p2.Y, (float)p2.Z));
			// The query is created per call and destroyed here, before filtering, so no query
			// outlives the call.
			mSceneManager.DestroyQuery(query);
			FilterBauteile(bauteile);
			return bauteile;
		}
	}
}
