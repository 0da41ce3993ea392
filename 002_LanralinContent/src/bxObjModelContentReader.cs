/*
 * Reads a model from XNB data into vertex and index arrays, then fills in tangents and binormals.
 * Read builds each full vertex with a zero tangent and binormal and copies its position into a
 * parallel shadow array. It then reads the indices and walks them three at a time, passing each
 * triangle's vertices by reference to TangentBinormals, which writes the results back into the
 * vertex array. The tb fields are scratch state shared by every call on one reader instance.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Content
{
    public class bxObjModelContentReader : ContentTypeReader<bxObjModelContents>
    {
        /// <summary>
        /// Scratch values for TangentBinormals; they carry no meaning between calls.
        /// </summary>
        private Vector3 tbEdge1, tbEdge2;
        private Vector2 tbEdge1uv, tbEdge2uv;
        private float tbR;
        private Vector3 tbTangent, tbBinormal;

        /// <summary>
        /// Solves the triangle's edge vectors against its UV edges for the directions in which U
        /// and V increase, then normalizes them. It overwrites the tangent and binormal of all
        /// three vertices, so a vertex shared by several triangles keeps the values from the last
        /// triangle processed.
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
            // This is the inverse of the UV determinant. For example, UV edges (1,0) and (0,1)
            // give 0*0 - 1*1 = -1, so the tangent comes out along edge1 and the binormal along
            // -edge2.
            tbR = 1 / (tbEdge1uv.Y * tbEdge2uv.X - tbEdge1uv.X * tbEdge2uv.Y);

            tbTangent = (tbEdge1 * -tbEdge2uv.Y + tbEdge2 * tbEdge1uv.Y) * tbR;
            tbBinormal = (tbEdge1 * -tbEdge2uv.X + tbEdge2 * tbEdge1uv.X) * tbR;
            
            tbTangent.Normalize();
            tbBinormal.Normalize();

            // assign calculated values to polygon.
            v1.Tangent = v2.Tangent = v3.Tangent = tbTangent;
            v1.Binormal = v2.Binormal = v3.Binormal = tbBinormal;
        }


        protected override bxObjModelContents Read(ContentReader input, bxObjModelContents existingInstance)
        {
            bxObjModelContents Contents = new bxObjModelContents();

            // read the number of vertices to create
            Contents.vertexBuffer = new VertexPositionNormalTextureTangentBinormal[input.ReadInt32()];
            // create a shadow buffer for this polygon/index array
            Contents.vertexShadowBuffer = new VertexPosition[Contents.vertexBuffer.Length];
            // Each vertex in the stream is a position, then a normal, then a texture coordinate,
            // read in that order.
            for (int vbi = 0; vbi < Contents.vertexBuffer.Length; vbi++)
            {
                // Create our pad - we need to add some bytes
                Contents.vertexBuffer[vbi] = new VertexPositionNormalTextureTangentBinormal(
                    input.ReadVector3(),
                    input.ReadVector3(),
                    input.ReadVector2(),
                    Vector3.Zero, Vector3.Zero);
                // the shadow buffer just has the position coordinates in it - no other override necessary
                Contents.vertexShadowBuffer[vbi] = new VertexPosition(Contents.vertexBuffer[vbi].Position);
            }


            // Indices are unsigned 16-bit values, so at most 65536 vertices are addressable. The
            // tangent loop reads them in groups of three.
            Contents.indexBuffer = new ushort[input.ReadInt32()];
            for (int ibi = 0; ibi < Contents.indexBuffer.Length; ibi++)
            {
                Contents.indexBuffer[ibi] = input.ReadUInt16();
            }
            

            // create the tangents
            {
                // Treats the indices as a triangle list. This must run after every vertex is read,
                // because it writes into the vertex array in place; the shadow positions are
                // unaffected.
                for (int x = 0; x < Contents.indexBuffer.Length; x += 3)
                {
                    this.TangentBinormals(ref Contents.vertexBuffer[Contents.indexBuffer[x]], ref Contents.vertexBuffer[Contents.indexBuffer[x + 1]],
                        ref Contents.vertexBuffer[Contents.indexBuffer[x + 2]]);
                }
            }

            return Contents;
        }
    }
}
