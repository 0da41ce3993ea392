using System.Linq;
using Microsoft.Xna.Framework;

namespace Lanralin.Content
{
    public struct BspVector3i
    {
        public int x, y, z;

        public BspVector3i(int vx, int vy, int vz)
        {
            this.x = vx;
            this.y = vy;
            this.z = vz;
        }
    }

    public struct BspVector2i
    {
        public int x, y;

        public BspVector2i(int vx, int vy)
        {
            this.x = vx;
            this.y = vy;
        }
    }

    /// <summary>
    /// Textures are used to map images to part of the level.
    /// The flags and contents are used to determine properties of the texture,
    /// Texture sort of works like a material is isn't comparable to .NET framework's texture2D
    /// </summary>
    public struct BspTexture
    {
        public string name;
        public int flags;
        public int contents;
        /// <summary>
        /// Size in bytes of one record in the source lump, not the size of this struct in memory.
        /// </summary>
        public static int size = 72;
    }
    /// <summary>
    /// Planes are used to divide space into polygon faces.
    /// </summary>
    public struct BspPlane
    {
        public Vector3 normal; // the normal of our plane
        /// <summary>
        /// Plane equation: a point P lies on the plane when dot(normal, P) equals distance.
        /// </summary>
        public float distance; // d=NP, the distance from the nearest origin
        public static int size = 16;
    }

    /// <summary>
    /// Nodes are used to divide up the level into a BSP Tree. 
    /// Each node contains a plane and two child indices which can either point to another node
    /// or a leaf. This allows the game to determine which side of the dividing plane the player is closest to.
    /// </summary>
    public struct BspNode
    {
        public int plane;
        // the number of splits creates a tree structure.
        public int[] children;
        public BspVector3i min;
        public BspVector3i max;
        public static int size = 36;
    }

    /// <summary>
    /// The leaf is the physical object that contains the information on a player's vicinity.
    /// </summary>
    public struct BspLeaf
    {
        public int cluster;
        public int area;
        public BspVector3i min;
        public BspVector3i max;
        public int leafFace;
        public int n_leafFaces;
        public int leafBrush;
        public int n_leafBrushes;
        public static int size = 48;
    }

    public struct BspLeafFace
    {
        public int face;
        public static int size = 4;
    }

    public struct BspLeafBrush
    {
        public int brush;
        public static int size = 4;
    }

    public struct BspModel
    {
        public Vector3 min, max;
        public int face, n_faces;
        public int brush, n_brushes;
        public static int size = 40;
    }

    public struct BspBrush
    {
        public int brushSide;
        public int n_brushSides;
        public int texture;
        public static int size = 12;
    }

    public struct BspBrushSide
    {
        public int plane;
        public int texture;
        public static int size = 8;
    }

    /// <summary>
    /// An individual vertex within the level.
    /// </summary>
    public struct BspVertex
    {
        /// <summary>
        /// The XYZ position
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// The texture coordinates relating to each texture.
        /// </summary>
        public Vector2 texcoord;
        /// <summary>
        /// The texture coordinates relating to the lightmap.
        /// </summary>
        public Vector2 lmcoord;
        /// <summary>
        /// The normal of this vertex within the level.
        /// </summary>
        public Vector3 normal;
        /// <summary>
        /// The color of this specific vertex.
        /// </summary>
        public Color color;

        /// <summary>
        /// Adds the position, normal and texture coordinates of two vertices; the color is left at its default.
        /// </summary>
        public static BspVertex operator +(BspVertex a, BspVertex b)
        {
            // Color is not carried over, so it comes out as its default in the result.
            return new BspVertex
            {
                position = new Vector3(a.position.X + b.position.X, a.position.Y + b.position.Y, a.position.Z + b.position.Z),
                normal = new Vector3(a.normal.X + b.normal.X, a.normal.Y + b.normal.Y, a.normal.Z + b.normal.Z),
                texcoord = new Vector2(a.texcoord.X + b.texcoord.X, a.texcoord.Y + b.texcoord.Y),
                lmcoord = new Vector2(a.lmcoord.X + b.lmcoord.X, a.lmcoord.Y + b.lmcoord.Y)
            };
        }
        /// <summary>
        /// Scales position, normal and both texture coordinates; color is again left at its
        /// default.
        /// </summary>
        public static BspVertex operator *(BspVertex a, float b)
        {
            return new BspVertex
            {
                position = new Vector3(a.position.X * b, a.position.Y * b, a.position.Z * b),
                normal = new Vector3(a.normal.X * b, a.normal.Y * b, a.normal.Z * b),
                texcoord = new Vector2(a.texcoord.X * b, a.texcoord.Y * b),
                lmcoord = new Vector2(a.lmcoord.X * b, a.lmcoord.Y * b)
            };
        }

        public static int size = 44;
    }

    public struct BspMeshVertex
    {
        public int offset;
        public static int size = 4;
    }

    public struct BspEffect
    {
        public string effect;
        public int brush;
        public int unknown;
        public static int size = 72;
    }

    public struct BspFace
    {
        public int texture;
        public int effect;
        public int type;
        public int vertex;
        public int n_vertices;
        public int meshVertex;
        public int n_meshVertices;
        public int lightmap;
        public BspVector2i lightmapStart, lightmapSize;
        public Vector3 lightmapOrigin;
        public Vector3 lightmap_s, lightmap_t;
        public Vector3 normal;
        public BspVector2i patchSize;
        public int texture_new;
        public static int size = 104;
    }
    
    public struct BspLightmap
    {
        /// <summary>
        /// Jagged bytes; the 49152-byte record size fits 128 x 128 texels at 3 bytes each.
        /// </summary>
        public byte[][] data;
        public static int size = 49152;
    }

    public struct BspLightVol
    {
        public Color ambient;
        public Color directional;
        // directional direction.
        public byte phi;
        public byte theta;
        public static int size = 8;
    }
}
