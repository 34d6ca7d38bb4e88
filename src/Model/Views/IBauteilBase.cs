/*
 * Shared read-only material and geometry members of Bauteile and Unterbauteile. Position, extent
 * and rotation are offered both as separate components and as Vector values. Thickness and density
 * are nullable.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using System;

namespace RALRAREX.Application.Model.Views
{
    public interface IBauteilBase
    {
        Material Material { get; }
        string Name { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
        Vector Position { get; }
        double dX { get; }
        double dY { get; }
        double dZ { get; }
        Vector Ausdehnung { get; }
        Nullable<double> Dicke { get; }
        Nullable<double> Dichte { get; }
        double WinkelX { get; }
        double WinkelY { get; }
        double WinkelZ { get; }
        Vector Rotation { get; }
    }
}
