// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: the scene. Nodes keep their children, parent, position and attached
// objects; what nothing reads back (scale, orientation, geometry, directions) is not kept, so a
// local translation moves a node like one in its parent's space, and a ray query finds nothing.
using System.Collections;
using System.Collections.Generic;

namespace Mogre
{
    public class SceneManager
    {
        public enum PrefabType { PT_CUBE, PT_SPHERE }

        internal SceneManager()
        {
        }

        public SceneNode RootSceneNode { get; } = new SceneNode();

        public ColourValue AmbientLight { get; set; }

        /// <summary>
        /// The name is ignored, so duplicate names are accepted here, while OGRE throws when a
        /// scene node of that name already exists.
        /// </summary>
        public SceneNode CreateSceneNode(string name) => new SceneNode();

        public Camera CreateCamera(string name) => new Camera();

        public Light CreateLight(string name) => new Light();

        public Entity CreateEntity(PrefabType ptype) => new Entity();

        /// <summary>
        /// The mesh name is ignored and the entity gets an empty mesh, while OGRE loads the named
        /// mesh and throws if it cannot be found.
        /// </summary>
        public Entity CreateEntity(string entityName, string meshName) => new Entity();

        public ManualObject CreateManualObject() => new ManualObject();

        public RaySceneQuery CreateRayQuery(Ray ray) => new RaySceneQuery { Ray = ray };

        /// <summary>
        /// The stand-in's queries hold nothing to release.
        /// </summary>
        public void DestroyQuery(RaySceneQuery query)
        {
        }
    }

    public class Node
    {
        public enum TransformSpace { TS_LOCAL }

        private readonly List<Node> mChildren = new List<Node>();

        internal Node()
        {
        }

        public Node Parent { get; private set; }

        public Vector3 Position { get; set; }

        internal List<Node> Children => mChildren;

        /// <summary>
        /// A child that already has a parent is accepted here: it is re-parented but stays in its
        /// old parent's list. OGRE throws instead.
        /// </summary>
        public void AddChild(Node child)
        {
            mChildren.Add(child);
            child.Parent = this;
        }

        public void RemoveChild(Node child)
        {
            if (mChildren.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void SetPosition(float x, float y, float z) => Position = new Vector3(x, y, z);

        public void SetScale(float x, float y, float z)
        {
        }

        public void Translate(Vector3 d) => Position += d;

        public void Translate(float x, float y, float z, TransformSpace relativeTo) => Position += new Vector3(x, y, z);

        public void Rotate(Vector3 axis, Radian angle)
        {
        }

        public void ResetOrientation()
        {
        }

        public void Roll(Radian angle)
        {
        }

        public void Pitch(Radian angle)
        {
        }
    }

    public class SceneNode : Node
    {
        private readonly List<MovableObject> mObjects = new List<MovableObject>();

        internal SceneNode()
        {
        }

        /// <summary>
        /// An object can be attached more than once, or to several nodes, in this stub, while OGRE
        /// throws when the object is already attached to a node.
        /// </summary>
        public void AttachObject(MovableObject obj) => mObjects.Add(obj);

        public MovableObject GetAttachedObject(ushort index) => mObjects[index];

        public void RemoveAndDestroyAllChildren()
        {
            while (Children.Count > 0)
            {
                var child = (SceneNode)Children[0];
                child.RemoveAndDestroyAllChildren();
                child.mObjects.Clear();
                RemoveChild(child);
            }
        }

        public void SetVisible(bool visible)
        {
        }

        public void _updateBounds()
        {
        }
    }

    public class MovableObject
    {
        internal MovableObject()
        {
        }

        public object UserObject { get; set; }

        /// <summary>
        /// All bits set by default, as in OGRE.
        /// </summary>
        public uint QueryFlags { get; set; } = 0xFFFFFFFF;

        /// <summary>
        /// OGRE's main render queue by default.
        /// </summary>
        public byte RenderQueueGroup { get; set; } = 50;
    }

    public class Entity : MovableObject
    {
        private readonly MeshPtr mMesh = new MeshPtr();

        internal Entity()
        {
        }

        public void SetMaterial(MaterialPtr material)
        {
        }

        public MeshPtr GetMesh() => mMesh;
    }

    public class ManualObject : MovableObject
    {
        internal ManualObject()
        {
        }

        public void EstimateVertexCount(uint vcount)
        {
        }

        public void Begin(string materialName, RenderOperation.OperationTypes opType = RenderOperation.OperationTypes.OT_TRIANGLE_LIST)
        {
        }

        public void Position(float x, float y, float z)
        {
        }

        public void TextureCoord(float u, float v)
        {
        }

        public void TextureCoord(float u, float v, float w)
        {
        }

        public void Index(uint idx)
        {
        }

        public void Quad(uint i1, uint i2, uint i3, uint i4)
        {
        }

        public void End()
        {
        }
    }

    public class Camera : MovableObject
    {
        private float mOrthoHeight = 100;

        internal Camera()
        {
        }

        public ProjectionType ProjectionType { get; set; } = ProjectionType.PT_PERSPECTIVE;
        public Vector3 Position { get; set; }

        public void LookAt(Vector3 targetPoint)
        {
        }

        public float NearClipDistance { get; set; } = 100;
        public float FarClipDistance { get; set; } = 100000;
        public float AspectRatio { get; set; } = 1.33333f;

        /// <summary>
        /// As in OGRE the height is stored and the width follows from the aspect ratio.
        /// </summary>
        public float OrthoWindowWidth
        {
            get { return mOrthoHeight * AspectRatio; }
            set { mOrthoHeight = value / AspectRatio; }
        }

        public float OrthoWindowHeight
        {
            get { return mOrthoHeight; }
            set { mOrthoHeight = value; }
        }

        public Radian FOVy { get; } = new Radian((float)(System.Math.PI / 4));

        /// <summary>
        /// Both matrices are always the identity in this stub, while OGRE computes them from the
        /// frustum settings and the camera's position and orientation.
        /// </summary>
        public Matrix4 ProjectionMatrix => Matrix4.Identity();

        public Matrix4 GetViewMatrix(bool ownFrustumOnly) => Matrix4.Identity();

        /// <summary>
        /// A ray from the camera position along the camera's default view direction (-z).
        /// </summary>
        public Ray GetCameraToViewportRay(float screenx, float screeny) => new Ray(Position, new Vector3(0, 0, -1));
    }

    public class Light : MovableObject
    {
        public enum LightTypes { LT_DIRECTIONAL }

        internal Light()
        {
        }

        public LightTypes Type { get; set; }
        public ColourValue DiffuseColour { get; set; }
        public ColourValue SpecularColour { get; set; }
        public Vector3 Position { get; set; }

        public void SetDirection(float x, float y, float z)
        {
        }
    }

    public class RaySceneQuery
    {
        internal RaySceneQuery()
        {
        }

        public Ray Ray { get; set; }
        public uint QueryMask { get; set; } = 0xFFFFFFFF;

        public void SetSortByDistance(bool sort)
        {
        }

        /// <summary>
        /// Finds nothing: the stand-in has no geometry to hit.
        /// </summary>
        public RaySceneQueryResult Execute() => new RaySceneQueryResult();
    }

    public class RaySceneQueryResultEntry
    {
        public float distance;
        public MovableObject movable;
    }

    public class RaySceneQueryResult : IEnumerable<RaySceneQueryResultEntry>
    {
        private readonly List<RaySceneQueryResultEntry> mEntries = new List<RaySceneQueryResultEntry>();

        internal RaySceneQueryResult()
        {
        }

        public int Count => mEntries.Count;

        public RaySceneQueryResultEntry this[int index] => mEntries[index];

        public IEnumerator<RaySceneQueryResultEntry> GetEnumerator() => mEntries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
