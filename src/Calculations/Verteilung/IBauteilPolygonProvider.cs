/*
 * Declares two forms of an IBauteilBase's geometry: a Triangle sequence, which RenderData
 * rasterizes, and a Quad array.
 */
using RALRAREX.Application.Model.Views;
using System.Collections.Generic;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public interface IBauteilPolygonProvider
    {
        IEnumerable<Triangle> GetBauteilTriangles(IBauteilBase bauteilBase);
        Quad[] GetBauteilQuads(IBauteilBase bauteilBase);
    }
}
