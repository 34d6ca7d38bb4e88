using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Model.Views
{
    public static class VerteilungExtensions
    {
        /// <summary>
        /// The distribution's extent along the axes of its plane.
        /// </summary>
        public static Vector GetDimensionVector(this IVerteilung verteilung)
        {
            return VerteilungsBerechnung.GetDimensionVector(verteilung.Dimensionen, verteilung.Dim1, verteilung.Dim2);
        }
    }
}
