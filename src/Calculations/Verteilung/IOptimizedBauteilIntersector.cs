/*
 * Declares a segment query from start to end whose results go into a caller-supplied BauteilHit
 * list.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System.Collections.Generic;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface IOptimizedBauteilIntersector
    {
        void IntersectBauteileInLine(List<BauteilHit> bauteile, Vector start, Vector end);
    }
}
