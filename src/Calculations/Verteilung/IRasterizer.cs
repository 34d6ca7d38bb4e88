/*
 * Declares rasterizing a Polygon by calling a callback with integer pixel coordinates.
 */
using System;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface IRasterizer
    {
        void Rasterize(Polygon polygon, Action<int, int> pixelAction);
    }
}
