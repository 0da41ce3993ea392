/*
 * Output of the model reader: full vertices, position-only copies and triangle-list indices.
 */
namespace Lanralin.Content
{
    public class bxObjModelContents
    {
        public VertexPositionNormalTextureTangentBinormal[] vertexBuffer;
        public VertexPosition[] vertexShadowBuffer;

        public ushort[] indexBuffer;
    }
}
