/*
 * Turns an IAufpunktPosition into a Vector by copying its X, Y and Z coordinates.
 */
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Model.Views
{
    public static class PositionExtensions
    {
        public static Vector Vector(this IAufpunktPosition position)
        {
            return new Vector(position.Position.X, position.Position.Y, position.Position.Z);
        }
    }
}
