// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: meshes. A stand-in mesh has no submeshes, so it holds no vertex or index
// data: the buffer types below are never handed out and only give their users something to
// compile against.
using System;
using System.Collections.Generic;

namespace Mogre
{
    public class Mesh
    {
        internal Mesh()
        {
        }

        /// <summary>
        /// The radius is ignored in this stub, while OGRE stores it as the mesh's bounding sphere
        /// radius.
        /// </summary>
        public void _setBoundingSphereRadius(float radius)
        {
        }
    }

    public class MeshPtr : Mesh
    {
        private readonly List<SubMesh> mSubMeshes = new List<SubMesh>();

        public VertexData sharedVertexData;

        internal MeshPtr()
        {
        }

        /// <summary>
        /// Nothing ever fills mSubMeshes, so this stub always reports 0 submeshes and GetSubMesh
        /// throws ArgumentOutOfRangeException for any index, while in OGRE both reflect the
        /// submeshes of the loaded mesh.
        /// </summary>
        public ushort NumSubMeshes => (ushort)mSubMeshes.Count;

        public SubMesh GetSubMesh(ushort index) => mSubMeshes[index];
    }

    public class SubMesh
    {
        public bool useSharedVertices;
        public VertexData vertexData;
        public IndexData indexData;
    }

    public class VertexData
    {
        public uint vertexCount;
        public VertexDeclaration vertexDeclaration;
        public VertexBufferBinding vertexBufferBinding;
    }

    public class IndexData
    {
        public uint indexCount;
        public HardwareIndexBufferSharedPtr indexBuffer;
    }

    public class VertexDeclaration
    {
        internal VertexDeclaration()
        {
        }

        public VertexElement FindElementBySemantic(VertexElementSemantic sem) => throw new NotSupportedException();
    }

    public unsafe class VertexElement
    {
        internal VertexElement()
        {
        }

        public ushort Source => throw new NotSupportedException();

        public void BaseVertexPointerToElement(void* pBase, float** pElem) => throw new NotSupportedException();
    }

    public class VertexBufferBinding
    {
        internal VertexBufferBinding()
        {
        }

        public HardwareVertexBufferSharedPtr GetBuffer(ushort index) => throw new NotSupportedException();
    }

    public unsafe class HardwareVertexBufferSharedPtr : IDisposable
    {
        internal HardwareVertexBufferSharedPtr()
        {
        }

        public uint VertexSize => throw new NotSupportedException();

        public void* Lock(HardwareBuffer.LockOptions options) => throw new NotSupportedException();

        public void Unlock() => throw new NotSupportedException();

        public void Dispose()
        {
        }
    }

    public unsafe class HardwareIndexBufferSharedPtr : IDisposable
    {
        internal HardwareIndexBufferSharedPtr()
        {
        }

        public HardwareIndexBuffer.IndexType Type => throw new NotSupportedException();

        public void* Lock(HardwareBuffer.LockOptions options) => throw new NotSupportedException();

        public void Unlock() => throw new NotSupportedException();

        public void Dispose()
        {
        }
    }
}
