using RALRAREX.Application.Model.Primitives;
using Mogre;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// An object in the 3D scene; UserObject links it back to the item it shows.
    /// </summary>
    internal interface IRenderObject
    {
        bool Visible { get; set; }
        SceneNode Node { get; }
        object UserObject { get; set; }

        /// <summary>
        /// opacity scales how the colour is applied.
        /// </summary>
        void SetColor(Color color, double opacity);
        void Remove();
    }
}
