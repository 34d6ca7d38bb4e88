// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: materials, textures and images; they keep only their names.

namespace Mogre
{
    /// <summary>
    /// Handle a manager returns from Create; it is cast to MaterialPtr or TexturePtr.
    /// </summary>
    public class ResourcePtr
    {
        internal ResourcePtr(object resource)
        {
            Resource = resource;
        }

        internal object Resource { get; }
    }

    public class Material
    {
        private readonly Technique mTechnique = new Technique();

        internal Material(string name)
        {
            Name = name;
        }

        protected Material(Material other)
            : this(other.Name)
        {
        }

        public string Name { get; }

        public bool ReceiveShadows { get; set; }

        /// <summary>
        /// A material has one technique with one pass.
        /// </summary>
        public Technique GetTechnique(ushort index)
        {
            if (index != 0) throw new System.ArgumentOutOfRangeException(nameof(index));
            return mTechnique;
        }

        /// <summary>
        /// This overload and the setters below keep nothing in this stub, while OGRE applies each
        /// setting to the passes of the material.
        /// </summary>
        public void SetSceneBlending(SceneBlendType sbt)
        {
        }

        public void SetSceneBlending(SceneBlendFactor sourceFactor, SceneBlendFactor destFactor)
        {
        }

        public void SetAmbient(float red, float green, float blue)
        {
        }

        public void SetDiffuse(float red, float green, float blue, float alpha)
        {
        }

        public void SetSelfIllumination(ColourValue selfIllum)
        {
        }

        public void SetDepthWriteEnabled(bool enabled)
        {
        }

        public void SetLightingEnabled(bool enabled)
        {
        }
    }

    public class MaterialPtr : Material
    {
        internal MaterialPtr(string name)
            : base(name)
        {
        }

        public MaterialPtr(Material obj)
            : base(obj)
        {
        }

        public static explicit operator MaterialPtr(ResourcePtr ptr) => (MaterialPtr)ptr.Resource;
    }

    public class Technique
    {
        private readonly Pass mPass = new Pass();

        public Pass GetPass(ushort index)
        {
            if (index != 0) throw new System.ArgumentOutOfRangeException(nameof(index));
            return mPass;
        }
    }

    public class Pass
    {
        /// <summary>
        /// The texture name is ignored, and the pass does not keep the unit it returns, unlike
        /// OGRE, which adds the new unit to the pass.
        /// </summary>
        public TextureUnitState CreateTextureUnitState(string textureName) => new TextureUnitState();
    }

    public class TextureUnitState
    {
        public enum TextureAddressingMode { TAM_CLAMP }

        internal TextureUnitState()
        {
        }

        public void SetTextureAddressingMode(TextureAddressingMode tam)
        {
        }
    }

    public class MaterialManager
    {
        public static MaterialManager Singleton { get; } = new MaterialManager();

        /// <summary>
        /// A new material is made on every call, even for a name already created, unlike OGRE,
        /// which throws when the name already exists.
        /// </summary>
        public ResourcePtr Create(string name, string group) => new ResourcePtr(new MaterialPtr(name));
    }

    public class Texture
    {
        internal Texture(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public TextureType TextureType { get; set; }

        public void LoadImage(Image img)
        {
        }
    }

    public class TexturePtr : Texture
    {
        internal TexturePtr(string name)
            : base(name)
        {
        }

        public static explicit operator TexturePtr(ResourcePtr ptr) => (TexturePtr)ptr.Resource;
    }

    public class TextureManager
    {
        public static TextureManager Singleton { get; } = new TextureManager();

        public ResourcePtr Create(string name, string group) => new ResourcePtr(new TexturePtr(name));
    }

    public class Image
    {
        /// <summary>
        /// Returns this image.
        /// </summary>
        public Image LoadDynamicImage(byte[] data, uint width, uint height, PixelFormat format) => this;
    }

    public class ResourceGroupManager
    {
        public static ResourceGroupManager Singleton { get; } = new ResourceGroupManager();

        public static string DEFAULT_RESOURCE_GROUP_NAME => "General";

        /// <summary>
        /// Nothing is loaded from a resource location: the stand-in draws nothing.
        /// </summary>
        public void AddResourceLocation(string name, string locType, string resGroup)
        {
        }

        public void InitialiseAllResourceGroups()
        {
        }
    }
}
