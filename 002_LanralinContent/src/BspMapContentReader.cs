using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Lanralin.Content
{
    /// <summary>
    /// A ContentTypeReader which reads BSP map data from the processed XNB file. 
    /// The load method does the additional work of generating the buffers used for drawing geometry in DirectX 9
    /// </summary>
    public class BspMapContentReader : ContentTypeReader<BspMapContents>
    {
        /// <summary>
        /// Scratch fields shared between calls, so one reader instance must not run
        /// TangentBinormals on two threads at once.
        /// </summary>
        private Vector3 tbEdge1, tbEdge2;
        private Vector2 tbEdge1uv, tbEdge2uv;
        private float tbR;
        private Vector3 tbTangent, tbBinormal;

        /// <summary>
        /// Perform a tangent binormal calculation
        /// </summary>
        private void TangentBinormals(ref VertexPositionNormalTextureTangentBinormal v1,
            ref VertexPositionNormalTextureTangentBinormal v2,
            ref VertexPositionNormalTextureTangentBinormal v3)
        {
            // http://forums.create.msdn.com/forums/t/53889.aspx
            tbEdge1 = v2.Position - v1.Position;
            tbEdge2 = v3.Position - v1.Position;
            tbEdge1uv = v2.TextureCoordinate - v1.TextureCoordinate;
            tbEdge2uv = v3.TextureCoordinate - v1.TextureCoordinate;
            // Inverse of the UV determinant; where a triangle's UVs are collinear there is none,
            // and its vertices keep the tangent and binormal they have.
            tbR = tbEdge1uv.Y * tbEdge2uv.X - tbEdge1uv.X * tbEdge2uv.Y;
            if (tbR == 0) return;
            tbR = 1 / tbR;

            // Solves the edge/UV system for the direction in which the texture U coordinate grows
            // across the triangle.
            tbTangent = (tbEdge1 * -tbEdge2uv.Y + tbEdge2 * tbEdge1uv.Y) * tbR;
            tbBinormal = (tbEdge1 * -tbEdge2uv.X + tbEdge2 * tbEdge1uv.X) * tbR;

            tbTangent.Normalize();
            tbBinormal.Normalize();

            // assign calculated values to polygon.
            v1.Tangent = v2.Tangent = v3.Tangent = tbTangent;
            // Every vertex of the triangle gets this triangle's result; a vertex shared by several
            // triangles keeps only the last one computed, with no averaging.
            v1.Binormal = v2.Binormal = v3.Binormal = tbBinormal;
        }
        
        /// <summary>
        /// Reads a custom content file which represents a BSP map.
        /// </summary>
        /// <param name="input">An instance of ContentReader used to read a reference to a source content file</param>
        /// <param name="existingInstance">The existing model instance</param>
        protected override BspMapContents Read(ContentReader input, BspMapContents existingInstance)
        {
            // existingInstance is ignored; every read builds a fresh object.
            BspMapContents Contents = new BspMapContents();

            // ---------------------------------- vertex Buffer start --------------------------------
            // read the number of vertices to create
            Contents.vertexBuffers = new VertexPositionNormalTextureTangentBinormal[input.ReadInt32()];
            // create a shadow buffer for this polygon/index array
            Contents.vertexShadowBuffer = new VertexPosition[Contents.vertexBuffers.Length];
            // The field order here (position, normal, texture coordinate) must match the writer;
            // tangent and binormal start at zero and are filled in below.
            for (int vbi = 0; vbi < Contents.vertexBuffers.Length; vbi++)
            {
                // Create our pad - we need to add some bytes
                Contents.vertexBuffers[vbi] = new VertexPositionNormalTextureTangentBinormal(input.ReadVector3(), input.ReadVector3(), input.ReadVector2(), Vector3.Zero, Vector3.Zero);
                // the shadow buffer just has the position coordinates in it - no other override necessary
                Contents.vertexShadowBuffer[vbi] = new VertexPosition(Contents.vertexBuffers[vbi].Position);
            }
            // ------------------------------------------------------------------------ vertex Buffer end

            // ------------------------------------------------------------------------ index Buffer start
            Contents.indexBuffers = new short[input.ReadInt32()];
            for (int ibi = 0; ibi < Contents.indexBuffers.Length; ibi++)
            {
                Contents.indexBuffers[ibi] = input.ReadInt16();
            }
            // ------------------------------------------------------------------------ index Buffer end
            
            Contents.vertexBufferOffsets = new int[input.ReadInt32()];
            Contents.vertexBufferSizes = new int[Contents.vertexBufferOffsets.Length];
            Contents.indexBufferOffsets = new int[Contents.vertexBufferOffsets.Length];
            Contents.indexBufferSizes = new int[Contents.vertexBufferOffsets.Length];
            for (int i = 0; i < Contents.vertexBufferOffsets.Length; i++)
            {
                Contents.vertexBufferOffsets[i] = (int)input.ReadInt32();
                Contents.vertexBufferSizes[i] = (int)input.ReadInt32();
                Contents.indexBufferOffsets[i] = (int)input.ReadInt32();
                Contents.indexBufferSizes[i] = (int)input.ReadInt32();
            }
            // ------------------------------------------------------------------------ offset read end

            // ------------------------------------------------------------------------ index shadow start
            // create the shadow buffers and align ALL the buffers.
            // since I have multiple buffers, there needs to be a consistent way of adjusting for the
            // overall index count, or partitioning each collection into a separate index buffer.
            Contents.indexShadowBuffer = new int[Contents.indexBuffers.Length];
            int idx, ioffset;
            for (int ioi = 0; ioi < Contents.indexBufferOffsets.Length; ioi++)
            {
                for (int ti = 0; ti < Contents.indexBufferSizes[ioi]; ti++)
                {
                    idx = Contents.indexBufferOffsets[ioi] + ti;
                    // Example: a mesh with vertex offset 500 and local index 7 becomes 507 in the
                    // shadow buffer.
                    ioffset = Contents.vertexBufferOffsets[ioi] + Contents.indexBuffers[Contents.indexBufferOffsets[ioi] + ti];
                    Contents.indexShadowBuffer[idx] = ioffset;
                }
            }
            // ------------------------------------------------------------------------ index shadow end

            // ------------------------------------------------------------------------ tangents start
            // create the tangents
            for (int i = 0; i < Contents.vertexBufferOffsets.Length; i++)
            {
                // because these are reduced buffers, we don't have to worry about dealing with
                // things we don't need.
                if (Contents.indexBufferSizes[i] > 0)
                {
                    // Assumes each mesh's index count is a multiple of 3; otherwise the last step
                    // reads indices from the next mesh or past the end.
                    for (int x = 0; x < Contents.indexBufferSizes[i]; x += 3)
                    {
                        TangentBinormals(
                            ref Contents.vertexBuffers[Contents.vertexBufferOffsets[i] + Contents.indexBuffers[Contents.indexBufferOffsets[i] + x]],
                            ref Contents.vertexBuffers[Contents.vertexBufferOffsets[i] + Contents.indexBuffers[Contents.indexBufferOffsets[i] + x + 1]],
                            ref Contents.vertexBuffers[Contents.vertexBufferOffsets[i] + Contents.indexBuffers[Contents.indexBufferOffsets[i] + x + 2]]
                            );
                    }
                }
            }
            // ------------------------------------------------------------------------ tangents end

            // ------------------------------------------------------------------------ entities start
            Contents.entityString = input.ReadString();
            Contents.entities = new BspEntity[input.ReadInt32()];
            for (int i = 0; i < Contents.entities.Length; i++)
            {
                Contents.entities[i] = new BspEntity();
                int entries = input.ReadInt32();
                for (int ii = 0; ii < entries; ii++)
                {
                    Contents.entities[i].data.Add(input.ReadString(), input.ReadString());
                }
            }
            // ------------------------------------------------------------------------ entities end

            // ------------------------------------------------------------------------ textures start
            Contents.textures = new BspTexture[input.ReadInt32()];
            // BspTexture is a struct, so assigning through the array index writes straight into
            // the stored element.
            for (int i = 0; i < Contents.textures.Length; i++)
            {
                Contents.textures[i].name = input.ReadString();
                Contents.textures[i].flags = input.ReadInt32();
                Contents.textures[i].contents = input.ReadInt32();
            }
            // ------------------------------------------------------------------------ textures end

            // ------------------------------------------------------------------------ nodes start
            Contents.nodes = new BspNode[input.ReadInt32()];
            for (int i = 0; i < Contents.nodes.Length; i++)
            {
                // The children array must be created per node because struct defaults leave it
                // null.
                Contents.nodes[i].children = new int[2];
                Contents.nodes[i].children[0] = input.ReadInt32();
                Contents.nodes[i].children[1] = input.ReadInt32();
                // The file stores max before min here, the reverse of the field order in BspNode.
                Contents.nodes[i].max = new BspVector3i(input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                Contents.nodes[i].min = new BspVector3i(input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                Contents.nodes[i].plane = input.ReadInt32();
            }
            // ------------------------------------------------------------------------ nodes end

            // ------------------------------------------------------------------------ planes start
            Contents.planes = new BspPlane[input.ReadInt32()];
            for (int i = 0; i < Contents.planes.Length; i++)
            {
                // Distance comes before the normal in the stream.
                Contents.planes[i].distance = (float)input.ReadSingle();
                Contents.planes[i].normal = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());
            }
            // ------------------------------------------------------------------------ planes end

            // ------------------------------------------------------------------------ leaves start
            Contents.leaves = new BspLeaf[input.ReadInt32()];
            for (int i = 0; i < Contents.leaves.Length; i++)
            {
                // Leaf fields are read in the stream's order, which differs from the field order
                // declared in BspLeaf.
                Contents.leaves[i].area = input.ReadInt32();
                Contents.leaves[i].cluster = input.ReadInt32();
                Contents.leaves[i].leafBrush = input.ReadInt32();
                Contents.leaves[i].leafFace = input.ReadInt32();
                Contents.leaves[i].max = new BspVector3i(input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                Contents.leaves[i].min = new BspVector3i(input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                Contents.leaves[i].n_leafBrushes = input.ReadInt32();
                Contents.leaves[i].n_leafFaces = input.ReadInt32();
            }
            // ------------------------------------------------------------------------ leaves end

            return Contents;
        }
    }
}
