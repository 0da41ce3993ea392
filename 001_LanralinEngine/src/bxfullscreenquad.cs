/*
 * Covers the whole render target with two triangles from four clip-space corners (−1 to 1) with
 * UVs. It draws with whatever effect pass the caller last applied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace Lanralin.Engine
{
    public class bxFullScreenQuad
    {
        public VertexDeclaration vdFullScreen;
        private VertexPositionTexture[] vptFullScreen;

        public bxFullScreenQuad()
        {
           
            vptFullScreen = new VertexPositionTexture[4];
            // UV v runs opposite to y: the top edge (y = 1) maps to v = 0, which matches texture
            // rows.
            vptFullScreen[0] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0));
            vptFullScreen[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0));
            vptFullScreen[2] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1));
            vptFullScreen[3] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1));
        }

        public void Draw()
        {
            // The four vertices form a triangle strip of two triangles, drawn from the array
            // without a vertex buffer.
            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vptFullScreen, 0, 2); 
        }
    }
}
