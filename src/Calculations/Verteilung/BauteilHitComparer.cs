/*
 * Orders hits by ascending Fx, nearest first along the line, through one shared stateless
 * instance.
 */
using System;
using System.Collections.Generic;

namespace RALRAREX.Application.Calculations.Verteilung
{
    class BauteilHitComparer : IComparer<BauteilHit>
    {
        public static readonly BauteilHitComparer INSTANCE = new BauteilHitComparer();
        
        public int Compare(BauteilHit x, BauteilHit y) {
            return x.Fx.CompareTo(y.Fx);
        }
    }
}
