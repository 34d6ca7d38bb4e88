/*
 * Copies mesh geometry into flat arrays and turns float grids into textures. GetMeshInformation
 * makes two passes over the submeshes: the first sizes the vertex and index arrays, and the second
 * fills them with transformed positions and indices rebased into the combined vertex array. Shared
 * vertex data is counted and copied once, however many submeshes use it. ArrayToImage and
 * ImageToTexture chain together: a row-major float array becomes an RGBA image, which is then
 * loaded into a new texture.
 */
using Mogre;

namespace RALRAREX.Application.UI.Window3D
{
    static class Utils
    {
        /// <summary>
        /// On return, vertices holds every position multiplied by transform, and indices holds each
        /// submesh's indices shifted so that they point into that one combined vertex array.
        /// vertex_count and index_count equal the two array lengths.
        /// </summary>
        public static unsafe void GetMeshInformation(MeshPtr mesh, out uint vertex_count, out Vector3[] vertices, out uint index_count, out ulong[] indices, Matrix4 transform)
        {
            // Ensures that a shared vertex block used by several submeshes is counted, and later
            // copied, only once.
            bool added_shared = false;
            uint current_offset = 0;
            // Start of the shared block inside vertices, so that every submesh using shared
            // vertices can rebase its indices to it.
            uint shared_offset = 0;
            uint next_offset = 0;
            uint index_offset = 0;

            // The first pass only sizes the arrays. Example: submesh A uses 4 shared vertices, B
            // owns 3 and C also uses the shared ones, which gives 4 + 3 = 7 vertices, while the
            // index count sums over all three submeshes.
            vertex_count = index_count = 0;

            for (ushort i = 0; i < mesh.NumSubMeshes; i++)
            {
                SubMesh submesh = mesh.GetSubMesh(i);
                if (submesh.useSharedVertices)
                {
                    if (!added_shared)
                    {
                        vertex_count += mesh.sharedVertexData.vertexCount;
                        added_shared = true;
                    }
                }
                else
                {
                    vertex_count += submesh.vertexData.vertexCount;
                }

                index_count += submesh.indexData.indexCount;
            }

            vertices = new Vector3[vertex_count];
            indices = new ulong[index_count];

            // Reset because the sizing pass left it true whenever any submesh uses shared
            // vertices.
            added_shared = false;

            for (ushort i = 0; i < mesh.NumSubMeshes; i++)
            {
                SubMesh submesh = mesh.GetSubMesh(i);
                VertexData vertex_data = submesh.useSharedVertices ? mesh.sharedVertexData : submesh.vertexData;

                // Copies vertices for every submesh with its own data, and for the first
                // shared-vertex submesh only.
                if (!submesh.useSharedVertices || (submesh.useSharedVertices && !added_shared))
                {
                    if (submesh.useSharedVertices)
                    {
                        added_shared = true;
                        shared_offset = current_offset;
                    }

                    // Only the position element is read. The loop below skips any other elements
                    // by stepping a whole VertexSize per vertex.
                    VertexElement posElem = vertex_data.vertexDeclaration.FindElementBySemantic(VertexElementSemantic.VES_POSITION);
                    HardwareVertexBufferSharedPtr vBuf = vertex_data.vertexBufferBinding.GetBuffer(posElem.Source);
                    // The buffer is locked read-only and is unlocked and disposed once this
                    // submesh's positions are copied.
                    byte* vertex = (byte*)vBuf.Lock(HardwareBuffer.LockOptions.HBL_READ_ONLY);

                    float* pReal;
                    for (int j = 0; j < vertex_data.vertexCount; ++j)
                    {
                        // Points pReal at the position inside the current vertex, from which three
                        // floats are read as x, y and z.
                        posElem.BaseVertexPointerToElement(vertex, &pReal);
                        Vector3 pt = new Vector3(pReal[0], pReal[1], pReal[2]);
                        vertices[current_offset + j] = (transform * pt);
                        vertex += vBuf.VertexSize;
                    }

                    vBuf.Unlock();
                    vBuf.Dispose();
                    // next_offset advances at once, but current_offset only moves at the end of
                    // the iteration, so the index rebasing below still uses this submesh's start.
                    next_offset += (uint)vertex_data.vertexCount;
                }

                IndexData index_data = submesh.indexData;
                HardwareIndexBufferSharedPtr ibuf = index_data.indexBuffer;

                // The index width comes from the buffer type. pShort aliases the same locked
                // memory for the 16-bit case.
                bool use32bitindexes = (ibuf.Type == HardwareIndexBuffer.IndexType.IT_32BIT);
                uint* pLong = (uint*)ibuf.Lock(HardwareBuffer.LockOptions.HBL_READ_ONLY);
                ushort* pShort = (ushort*)pLong;
                // Example: if B's own vertices start at 4 in the combined array, B's index 2 is
                // stored as 6. Shared-vertex submeshes add shared_offset instead.
                uint offset = submesh.useSharedVertices ? shared_offset : current_offset;

                if (use32bitindexes)
                {
                    for (int k = 0; k < index_data.indexCount; k++)
                    {
                        indices[index_offset++] = (ulong)pLong[k] + offset;
                    }
                }
                else
                {
                    for (int k = 0; k < index_data.indexCount; k++)
                    {
                        indices[index_offset++] = (ulong)pShort[k] + offset;
                    }
                }

                ibuf.Unlock();
                ibuf.Dispose();
                current_offset = next_offset;
            }
        }

        /// <summary>
        /// A fresh GUID name keeps each created texture distinct within the default resource group.
        /// The texture is set to 2D before the image is loaded into it.
        /// </summary>
        public static TexturePtr ImageToTexture(this Image image)
        {
            var texName = System.Guid.NewGuid().ToString();
            var texture = (TexturePtr)TextureManager.Singleton.Create(texName, ResourceGroupManager.DEFAULT_RESOURCE_GROUP_NAME);
            texture.TextureType = TextureType.TEX_TYPE_2D;
            texture.LoadImage(image);
            return texture;
        }

        /// <summary>
        /// One pixel per value of a row-major distribution with width values per row, coloured by
        /// the mapper.
        /// </summary>
        public static Image ArrayToImage(this float[] daten, int width, IColorMapper mapper)
        {
            // Integer division: values left over after the last full row are ignored, and a width
            // of 0 throws DivideByZeroException.
            int height = daten.Length / width;
            var pixels = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                var farbe = mapper.ToColor(daten[i]);
                // Maps a channel in 0 to 1 onto 0 to 255 with rounding, e.g. 0.5 gives 127.5 + 0.5
                // = 128. Each pixel takes four bytes in RGBA order.
                pixels[4 * i] = (byte)(farbe.r * 255 + 0.5f);
                pixels[4 * i + 1] = (byte)(farbe.g * 255 + 0.5f);
                pixels[4 * i + 2] = (byte)(farbe.b * 255 + 0.5f);
                pixels[4 * i + 3] = (byte)(farbe.a * 255 + 0.5f);
            }

            return new Image().LoadDynamicImage(pixels, (uint)width, (uint)height, PixelFormat.PF_BYTE_RGBA);
        }
    }
}
