/*
 * Base class for drawable objects: protected slots for geometry and shadow buffers, vertex
 * declarations and counts, plus public render states and empty virtual render, shadow and update
 * hooks for subclasses to override.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public class bxRenderable
    {
        //geometry buffers
        protected IndexBuffer ibGeometryIndices = null;
        protected VertexBuffer vbGeometryVertices = null;

        //shadow buffers
        protected VertexBuffer vbShadowGeometryVertices = null;

        //number of metadata
        protected int iNumVertices = 0;
        protected int iNumTriangles = 0;

        //geometry object settings
        protected VertexDeclaration vdGeometryVertices = null;
        protected int iGeometryVertexSize = 0;

        protected VertexDeclaration vdShadowGeometryVertices = null;
        protected int iShadowGeometryVertexSize = 0;

        /// <summary>
        /// Public so each object can carry its own states; the defaults match the culling and depth
        /// that bxBspMap.RenderGeometry sets.
        /// </summary>
        public RasterizerState rasterizerState = RasterizerState.CullCounterClockwise;
        public DepthStencilState depthStencilState = DepthStencilState.Default;
        public BlendState blendState = BlendState.Opaque;

        public bxRenderable()
        {
        }

        /// <summary>
        /// Empty here, so a plain bxRenderable draws nothing; the camera is passed by ref.
        /// </summary>
        public virtual void RenderGeometry(ref bxFPSCamera inCamera)
        {
        }     

        public virtual void RenderShadows(bxDeferredLight inLight)
        {
        }

        public virtual void Update()
        {
        }

    }
}
