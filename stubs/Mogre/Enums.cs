// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: the enumerations, with the values the program uses.
namespace Mogre
{
    public enum SceneType { ST_GENERIC = 1 }

    public enum ProjectionType { PT_ORTHOGRAPHIC, PT_PERSPECTIVE }

    public enum SceneBlendType { SBT_MODULATE }

    public enum SceneBlendFactor { SBF_SOURCE_ALPHA, SBF_ONE_MINUS_SOURCE_ALPHA }

    public enum TextureType { TEX_TYPE_2D = 2 }

    /// <summary>
    /// PF_BYTE_RGBA: four bytes per pixel in the order red, green, blue, alpha.
    /// </summary>
    public enum PixelFormat { PF_BYTE_RGBA }

    public enum VertexElementSemantic { VES_POSITION = 1 }

    public class RenderOperation
    {
        public enum OperationTypes { OT_LINE_LIST = 2, OT_TRIANGLE_LIST = 4 }
    }

    public class HardwareBuffer
    {
        public enum LockOptions { HBL_READ_ONLY }
    }

    public class HardwareIndexBuffer
    {
        public enum IndexType { IT_16BIT, IT_32BIT }
    }
}
