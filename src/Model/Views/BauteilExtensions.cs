/*
 * Extension helpers on parts: an axis-by-axis box overlap test, a thickness with fallback to the
 * smallest extent, and a lookup of the material's RPSF resolver for a nuclide using the part's own
 * density.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;

using System;
using System.Linq;

namespace RALRAREX.Application.Model.Views
{
    public static class BauteilExtensions
    {
        /// <summary>
        /// The part spans X to X+dX, and likewise on Y and Z. It overlaps only if all three axes
        /// overlap, and the first axis without overlap returns false.
        /// </summary>
        public static bool OverlapsAABB(this IBauteilBase bauteilBase, Vector aabbMin, Vector aabbMax)
        {
            if (!DimOverlap(bauteilBase.X, bauteilBase.dX, aabbMin.X, aabbMax.X))
            {
                return false;
            }

            if (!DimOverlap(bauteilBase.Y, bauteilBase.dY, aabbMin.Y, aabbMax.Y))
            {
                return false;
            }

            if (!DimOverlap(bauteilBase.Z, bauteilBase.dZ, aabbMin.Z, aabbMax.Z))
            {
                return false;
            }

            return true;
        }

        public static double GetDicke(this IBauteilBase bauteilBase)
        {
            // An unset or non-positive Dicke falls back to the smallest extent; for example, Dicke
            // 0 with extents 2, 0.5 and 3 gives 0.5.
            if (bauteilBase.Dicke.HasValue && bauteilBase.Dicke.Value > 0.0)
            {
                return bauteilBase.Dicke.Value;
            }
            return Math.Min(Math.Min(bauteilBase.dX, bauteilBase.dY), bauteilBase.dZ);
        }

        public static IRPSFResolver GetNuklidRPSFs(this IBauteilBase bauteil, string nuklidName)
        {
            return bauteil.Material.RPSFs.GetNuklidRPSFs(nuklidName, bauteil.Dichte);
        }

        /// <summary>
        /// Compares the distance between centers with the sum of half-lengths, and Math.Abs copes
        /// with negative extents or swapped min and max. Touching counts as overlap: pos 0 with
        /// extent 2 against min 2, max 4 gives |1−3| = 2 ≤ 1+1, so the result is true.
        /// </summary>
        private static bool DimOverlap(double pos, double ausdehnung, double min, double max)
        {
            var posCenter = pos + ausdehnung / 2;
            var halfCenter = (min + max) / 2;
            var intervalLengthHalf = Math.Abs(ausdehnung) / 2;
            var otherLengthHalf = Math.Abs(min - max) / 2;
            var result = (Math.Abs(posCenter - halfCenter) <= (intervalLengthHalf + otherLengthHalf));
            return result;
        }
    }
}
