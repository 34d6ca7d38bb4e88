// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: materials, textures, images and meshes; they keep what is set on them.
using System.Collections.Generic;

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
        /// <summary>
        /// Shared by a material and every MaterialPtr made from it.
        /// </summary>
        private sealed class State
        {
            public string Name;
            public bool ReceiveShadows = true;
            public readonly Technique Technique = new Technique();
            public SceneBlendType? BlendType;
            public SceneBlendFactor? SourceFactor, DestFactor;
            public ColourValue Ambient, Diffuse, SelfIllumination;
            public bool DepthWriteEnabled = true, LightingEnabled = true;
        }

        private readonly State mState;

        internal Material(string name)
        {
            mState = new State { Name = name };
        }

        protected Material(Material other)
        {
            mState = other.mState;
        }

        public string Name => mState.Name;

        public bool ReceiveShadows
        {
            get { return mState.ReceiveShadows; }
            set { mState.ReceiveShadows = value; }
        }

        /// <summary>
        /// A material has one technique with one pass.
        /// </summary>
        public Technique GetTechnique(ushort index)
        {
            if (index != 0) throw new System.ArgumentOutOfRangeException(nameof(index));
            return mState.Technique;
        }

        public void SetSceneBlending(SceneBlendType sbt)
        {
            mState.BlendType = sbt;
            mState.SourceFactor = mState.DestFactor = null;
        }

        public void SetSceneBlending(SceneBlendFactor sourceFactor, SceneBlendFactor destFactor)
        {
            mState.BlendType = null;
            mState.SourceFactor = sourceFactor;
            mState.DestFactor = destFactor;
        }

        public void SetAmbient(float red, float green, float blue) => mState.Ambient = new ColourValue(red, green, blue);

        public void SetDiffuse(float red, float green, float blue, float alpha) => mState.Diffuse = new ColourValue(red, green, blue, alpha);

        public void SetSelfIllumination(ColourValue selfIllum) => mState.SelfIllumination = selfIllum;

        public void SetDepthWriteEnabled(bool enabled) => mState.DepthWriteEnabled = enabled;

        public void SetLightingEnabled(bool enabled) => mState.LightingEnabled = enabled;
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
        private readonly List<TextureUnitState> mTextureUnitStates = new List<TextureUnitState>();

        public TextureUnitState CreateTextureUnitState(string textureName)
        {
            var state = new TextureUnitState(textureName);
            mTextureUnitStates.Add(state);
            return state;
        }
    }

    public class TextureUnitState
    {
        public enum TextureAddressingMode { TAM_CLAMP }

        private readonly string mTextureName;
        private TextureAddressingMode? mAddressingMode;

        internal TextureUnitState(string textureName)
        {
            mTextureName = textureName;
        }

        public void SetTextureAddressingMode(TextureAddressingMode tam) => mAddressingMode = tam;
    }

    public class MaterialManager
    {
        private readonly Dictionary<string, MaterialPtr> mMaterials = new Dictionary<string, MaterialPtr>();

        public static MaterialManager Singleton { get; } = new MaterialManager();

        /// <summary>
        /// As in OGRE, a name can be created only once.
        /// </summary>
        public ResourcePtr Create(string name, string group)
        {
            var material = new MaterialPtr(name);
            mMaterials.Add(name, material);
            return new ResourcePtr(material);
        }
    }

    public class Texture
    {
        private Image mImage;

        internal Texture(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public TextureType TextureType { get; set; }

        public void LoadImage(Image img) => mImage = img;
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
        private readonly Dictionary<string, TexturePtr> mTextures = new Dictionary<string, TexturePtr>();

        public static TextureManager Singleton { get; } = new TextureManager();

        public ResourcePtr Create(string name, string group)
        {
            var texture = new TexturePtr(name);
            mTextures.Add(name, texture);
            return new ResourcePtr(texture);
        }
    }

    public class Image
    {
        private byte[] mData;
        private uint mWidth, mHeight;
        private PixelFormat mFormat;

        /// <summary>
        /// Takes the pixels in rows of width pixels; returns this image.
        /// </summary>
        public Image LoadDynamicImage(byte[] data, uint width, uint height, PixelFormat format)
        {
            mData = data;
            mWidth = width;
            mHeight = height;
            mFormat = format;
            return this;
        }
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
