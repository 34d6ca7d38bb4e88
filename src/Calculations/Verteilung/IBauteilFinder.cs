/*
 * Declares IBauteil queries for an axis-aligned box, given by its min and max corners, and for a
 * line segment.
 */
using System.Collections.Generic;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface IBauteilFinder
    {
        IEnumerable<IBauteil> FindBauteile(Vector aabbMin, Vector aabbMax);

        IEnumerable<IBauteil> FindBauteileInLine(Vector start, Vector end);
    }
}
