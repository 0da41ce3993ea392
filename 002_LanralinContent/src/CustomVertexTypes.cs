/*
 * Defines two XNA vertex layouts: a lighting vertex carrying position, normal, texture coordinate,
 * tangent and binormal, and a position-only vertex for the shadow buffers. Each layout has a
 * static VertexDeclaration whose byte offsets must match its field order, and returns it through
 * IVertexType.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Content
{
    public struct VertexPositionNormalTextureTangentBinormal : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector3 Tangent;
        public Vector3 Binormal;

        /// <summary>
        /// Offsets are running sums of element sizes, with Vector3 taking 12 bytes and Vector2
        /// taking 8: 0, 12, 24, 32, 44, for a 56-byte stride. Reordering the fields means changing
        /// these offsets.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
            new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0)
        );

        public VertexPositionNormalTextureTangentBinormal(Vector3 inPosition, Vector3 inNormal, Vector2 inTextureCoordinate, Vector3 inTangent, Vector3 inBinormal)
        {
            Position = inPosition;
            Normal = inNormal;
            TextureCoordinate = inTextureCoordinate;
            Tangent = inTangent;
            Binormal = inBinormal;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }

    /// <summary>
    /// Holds the position of a vertex for use when the vertices are concatenated 
    /// into a single buffer.
    /// </summary>
    public struct VertexPosition : IVertexType
    {
        public Vector3 Position;

        /// <summary>
        /// A single Position element at offset 0 gives a 12-byte stride.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)
        );

        public VertexPosition(Vector3 inPosition)
        {
            Position = inPosition;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
