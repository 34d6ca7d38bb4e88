/*
 * Factory for Mogre scene objects: scene nodes, mesh entities, materials, and manual objects for a
 * textured quad, a line box and a line between two points.
 */
using RALRAREX.Application.Model.Primitives;
using Mogre;

namespace RALRAREX.Application.UI.Window3D
{
    internal interface IRenderObjectBuilder
    {
        SceneNode CreateSceneNode();
        Entity CreateEntity(string meshName);
        Material CreateMaterial();
        /// <summary>
        /// Returns the quad's material through the out parameter along with the object itself.
        /// </summary>
        ManualObject CreateAxisAlignedQuad(TexturePtr texture, Vector topleft, Vector bottomright, out Material material);
        ManualObject CreateAxisAlignedLineBox(Vector topleft, Vector bottomright, Color color);
        ManualObject CreateLine(Vector from, Vector to, Color color);
    }
}
