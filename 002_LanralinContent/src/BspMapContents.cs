using System.Linq;
using Microsoft.Xna.Framework;

namespace Lanralin.Content
{
    /// <summary>
    /// Holds everything read for one map; the reader fills only the vertex, index, offset, entity,
    /// texture, node, plane and leaf fields, so the other lumps stay null after loading.
    /// </summary>
    public class BspMapContents
    {
        /// <summary>
        /// Contains the various lumps stored in the BSP file.
        /// </summary>
        public BspHeader header;
        /// <summary>
        /// A list of all the vertices in the map.
        /// </summary>
        public BspVertex[] vertices;
        
        /// <summary>
        /// One combined vertex array for every mesh; each mesh's indices are local and must be
        /// shifted by its entry in vertexBufferOffsets.
        /// </summary>
        public VertexPositionNormalTextureTangentBinormal[] vertexBuffers;
        public VertexPosition[] vertexShadowBuffer;

        /// <summary>
        /// Mesh-local 16-bit indices, so no single mesh may address more than 32767 vertices.
        /// </summary>
        public short[] indexBuffers;
        /// <summary>
        /// Same positions as indexBuffers but with the vertex offset already added, so one draw
        /// over vertexShadowBuffer needs no per-mesh base vertex.
        /// </summary>
        public int[] indexShadowBuffer;
        
        public int[] vertexBufferOffsets;
        public int[] indexBufferOffsets;
        public int[] vertexBufferSizes;
        public int[] indexBufferSizes;

        public BspEntity[] entities;
        public string entityString;
        public BspTexture[] textures;
        public BspPlane[] planes;
        public BspNode[] nodes;
        public BspLeaf[] leaves;
        public BspLeafFace[] leafFaces;
        public BspLeafBrush[] leafBrushes;
        public BspModel[] bspModels;
        public BspBrush[] brushes;
        public BspBrushSide[] brushSides;

        public BspMeshVertex[] meshVertices;
        public BspEffect[] effects;
        public BspFace[] faces;
        public BspLightmap[] lightmaps;
        public BspLightVol[][][] lightVols;
        public BspVis vis;

        /// <summary>
        /// Is the target cluster visible from a given cluster.
        /// </summary>
        private bool visTest(int visCluster, int testCluster)
        {
            // Without visibility data, or with a negative cluster (outside the map), everything
            // counts as visible.
            if (vis.data == null || visCluster < 0)
                return true;
            // get the number of bytes per cluster * visCluster + the byte in the bitset that represents testCluster.
            int i = visCluster * vis.clusterSize + (testCluster >> 3);
            // Each cluster owns clusterSize bytes, one bit per target cluster; e.g. clusterSize 4,
            // visCluster 2, testCluster 11 gives byte 8 + 1 = 9, bit 3.
            byte v = vis.data[i];
            // check whether the bit at position (testCluster & 7) is set
            return !((v & (1 << (testCluster & 7))) == 0);
        }
    }
}
