/*
 * Builds a quad in world space that fills the camera's view on each draw. It does this by putting
 * each corner halfway along the frustum edge that joins a near corner to the far corner behind it.
 * The light passes draw it with an identity world matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using Lanralin.Content;
using VertexPosition = Lanralin.Content.VertexPosition;

namespace Lanralin.Engine
{
    public class bxFullScreenQuad3D
    {
        public VertexDeclaration vdFullScreen3D;
        private VertexPosition[] vptFullScreen3D;
        private BoundingFrustum frustum;
        private Vector3[] frustumCornersWS;

        public bxFullScreenQuad3D()
        {
            vptFullScreen3D = new VertexPosition[4];
            vptFullScreen3D[0] = new VertexPosition(new Vector3(-1, 1, 0));
            vptFullScreen3D[1] = new VertexPosition(new Vector3(1, 1, 0));
            vptFullScreen3D[2] = new VertexPosition(new Vector3(-1, -1, 0));
            vptFullScreen3D[3] = new VertexPosition(new Vector3(1, -1, 0));
            // The identity matrix is only a placeholder, because Draw sets the real camera matrix
            // before using the frustum.
            frustum = new BoundingFrustum(Matrix.Identity);
            frustumCornersWS = new Vector3[8];
        }

        public void Draw(bxFPSCamera inCamera)
        {
            // The constructor's vertex positions are replaced here on every call. XNA gives
            // corners 0 to 3 on the near plane and 4 to 7 on the far plane in the same order, so
            // each pair lies on a single view ray.
            frustum.Matrix = inCamera.viewMatrix * inCamera.projectionMatrix;
            frustum.GetCorners(frustumCornersWS);
            // The midpoint keeps the quad on the same screen corner. For example, with a near
            // plane of 0.1 and a far plane of 1000 the quad sits about 500.05 in front of the
            // camera.
            vptFullScreen3D[0].Position = Vector3.Lerp(frustumCornersWS[0], frustumCornersWS[4], 0.5f); 
            vptFullScreen3D[1].Position = Vector3.Lerp(frustumCornersWS[1], frustumCornersWS[5], 0.5f);
            vptFullScreen3D[2].Position = Vector3.Lerp(frustumCornersWS[3], frustumCornersWS[7], 0.5f);
            vptFullScreen3D[3].Position = Vector3.Lerp(frustumCornersWS[2], frustumCornersWS[6], 0.5f);
            bxGame.device.DrawUserPrimitives<VertexPosition>(PrimitiveType.TriangleStrip, vptFullScreen3D, 0, 2); 
        }
    }
}
