using Mogre;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// The coordinate axes of the 3D view: x red, y green, z blue.
    /// </summary>
    internal static class CoordinateAxis
    {
        public enum AxisType
        {
            x,
            y,
            z
        }

        /// <summary>
        /// A line from origin along the given axis, as long as size's component on that axis, on
        /// a new node that is not yet part of the scene.
        /// </summary>
        public static SceneNode Create(Vector3 origin, Vector3 size, AxisType axis, IRenderObjectBuilder builder)
        {
            var to = new Vector(origin.x, origin.y, origin.z);
            Color color;
            switch (axis)
            {
                case AxisType.x:
                    to.X += size.x;
                    color = new Color(1f, 0f, 0f, 1f);
                    break;
                case AxisType.y:
                    to.Y += size.y;
                    color = new Color(0f, 1f, 0f, 1f);
                    break;
                default:
                    to.Z += size.z;
                    color = new Color(0f, 0f, 1f, 1f);
                    break;
            }

            var node = builder.CreateSceneNode();
            node.AttachObject(builder.CreateLine(new Vector(origin.x, origin.y, origin.z), to, color));
            return node;
        }
    }
}
