/*
 * Declares an operation that turns two points into a collection of BauteilHit values.
 */
using System.Collections.Generic;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Calculations
{
    public interface IBauteilLineIntersector
    {
        ICollection<BauteilHit> Intersect(Vector p1, Vector p2);
    }
}
