using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    /// <summary>
    /// Forward renderer: the scene is drawn straight into one target with a depth buffer, lit in
    /// its effects, and handed to the post-process targets at End. The effects are static, as in
    /// the deferred renderer, so the renderables set their parameters directly.
    /// </summary>
    public class bxForwardRenderer : bxRenderManager
    {
        /// <summary>
        /// Position-texture geometry: walls, ground and trails.
        /// </summary>
        public static Effect fxRender;
        /// <summary>
        /// Models with normals, tangents and binormals.
        /// </summary>
        public static Effect fxRender_tbn;

        private RenderTarget2D rtScene;

        public bxForwardRenderer()
        {
            type = bxRendererType.forward;

            fxRender = bxGame.content.Load<Effect>("fx\\forward\\render");
            fxRender_tbn = bxGame.content.Load<Effect>("fx\\forward\\render_tbn");

            Initialize();

            // The post-process targets have no depth buffer, so the frame is drawn here first.
            rtScene = new RenderTarget2D(bxGame.device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
        }

        public override void Start()
        {
            bxGame.device.SetRenderTarget(rtScene);
            bxGame.device.Clear(Color.Black);
        }

        public override void RenderScene(int inScene, bxFPSCamera inCamera)
        {
            bxGame.sceneManager.scenes[inScene].RenderGeometry(inCamera);
        }

        /// <summary>
        /// Copies the frame into the current post-process target, where PostProcess and
        /// DrawToScreen find it, and unbinds it.
        /// </summary>
        public override void End()
        {
            bxGame.device.SetRenderTarget(rtPostProcess[iPPindex]);
            bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            bxGame.spriteBatch.Draw(rtScene, Vector2.Zero, Color.White);
            bxGame.spriteBatch.End();
            base.End();
        }

        public override void SetCubemap(ref TextureCube txCubemap)
        {
            fxRender_tbn.Parameters["p_tx_Cubemap"].SetValue(txCubemap);
        }
    }
}
