/*
 * Draws a scene in deferred steps. First the geometry and sky fill three G-buffer targets:
 * diffuse, normal and depth. Then every light in every BSP of the scene adds its lighting into
 * rtShading. Combine then merges the G-buffers and rtShading into the current post-process target,
 * and DrawToScreen runs last. Render calls these steps in that order. BeginLights must run before
 * any light is drawn, and EndLights must run after the last one. All spot lights share one shadow
 * map, so each spot light's shadow pass is followed at once by its light draw. Shadows are off, so
 * the shadow passes return at once and a white texture is bound in place of the shadow map.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace Lanralin.Engine
{
    public class bxDeferredRenderer : bxRenderManager
    {
        /// <summary>
        /// These effects are static, so every instance shares them, and each new renderer loads and
        /// assigns them again.
        /// </summary>
        public static Effect fxDeferredRenderBuffers;
        public static Effect fxDeferredRenderBuffersAlpha;
        public static Effect fxDeferredPointLight;
        public static Effect fxDepthPreview;
        public static Effect fxDeferredSkySphere;
        public static Effect fxSpotLightSM;
        public static Effect fxSpotLightShadowSM;
        public static Effect fxDirectionalLightSM;
        public static Effect fxDirectionalLightShadowSM;
        public static Effect fxDeferredCombineSM;
        public static Effect fxWireframe;
        private bool bEnableWireframe = true;

        /// <summary>
        /// This is the side length of the square shadow map. It also sets p_f_ShadowMapSize and
        /// halfPixelShadow; with 512, half a texel is 0.5 / 512 = 0.0009765625 in UV.
        /// </summary>
        private int iShadowMapResolution = 512;
        
        /// <summary>
        /// This white texture is bound in place of rtShadowSM whenever bEnableShadows is false.
        /// </summary>
        private Texture2D txShadowDefault;

        /// <summary>
        /// rtDiffuseG, rtNormalG and rtDepthG are filled together by RenderScene as multiple render
        /// targets. BeginLights and Combine then read them as textures.
        /// </summary>
        public RenderTarget2D rtDiffuseG;
        public RenderTarget2D rtNormalG;
        public RenderTarget2D rtDepthG;
        
        public RenderTarget2D rtShading;
        /// <summary>
        /// One shadow map is reused by every shadow pass. Each pass clears and overwrites it, so a
        /// light must be drawn before the next shadow pass runs.
        /// </summary>
        public RenderTarget2D rtShadowSM;
        
        private float lightClip = 0.0f;
        
        /// <summary>
        /// The constructor copies this into the light effects' p_b_EnableShadows only once. The
        /// shadow passes and the shadow texture choice read it on every call.
        /// </summary>
        private bool bEnableShadows = false;

        /// <summary>
        /// This sphere is the light volume for spot lights. DrawSpotLightSM scales it and moves it
        /// to each light.
        /// </summary>
        private Model sphereModel;
        /// <summary>
        /// This is half a texel in UV at back-buffer size. For 1280×720 it is (0.5/1280, 0.5/720) =
        /// (0.000390625, about 0.000694).
        /// </summary>
        private Vector2 halfPixel;
        private Vector2 halfPixelShadow;
        /// <summary>
        /// BeginLights sets this to true. The first light that clears rtShading sets it to false,
        /// and EndLights clears rtShading itself if it is still true.
        /// </summary>
        private bool bFirstLight = false;

        public VertexDeclaration vdScene;
        public VertexDeclaration vdShadows;

        /// <summary>
        /// Scratch rectangle that ShowBuffers reuses for each thumbnail.
        /// </summary>
        Rectangle rectRT;
        
        /// <summary>
        /// BeginLights sets this. The Draw*LightSM methods and ShowBuffers read it, so BeginLights
        /// has to run before any of them.
        /// </summary>
        public bxFPSCamera camera;

        /// <summary>
        /// Targets are sized from the back buffer as it is at construction. Constant effect
        /// parameters are set here once, and per-frame values are set later in BeginLights and per
        /// light.
        /// </summary>
        public bxDeferredRenderer() {
            type = bxRendererType.deferred;
            //------------------------------------------------------------
            // Load effects
            //------------------------------------------------------------
            fxDeferredRenderBuffers = bxGame.content.Load<Effect>("fx\\deferred\\deferred2_renderg");
            fxDeferredRenderBuffersAlpha = bxGame.content.Load<Effect>("fx\\deferred\\deferred2_renderg_alpha");
            fxDepthPreview = bxGame.content.Load<Effect>("fx\\deferred\\depth_preview");
            fxDeferredSkySphere = bxGame.content.Load<Effect>("fx\\deferred\\deferred_skysphere");
            fxSpotLightSM = bxGame.content.Load<Effect>("fx\\deferred\\deferred_spotlight_sm");
            fxSpotLightShadowSM = bxGame.content.Load<Effect>("fx\\deferred\\deferred_spotlight_shadow_sm");
            fxDirectionalLightSM = bxGame.content.Load<Effect>("fx\\deferred\\deferred_directionallight_sm");
            fxDirectionalLightShadowSM = bxGame.content.Load<Effect>("fx\\deferred\\deferred_directionallight_shadow_sm");
            fxDeferredCombineSM = bxGame.content.Load<Effect>("fx\\deferred\\deferred_combine_sm");
            txShadowDefault = bxGame.content.Load<Texture2D>("textures\\common\\white");

            fxWireframe = bxGame.content.Load<Effect>("fx\\deferred\\deferred_wireframe");

            //------------------------------------------------------------
            // Create Render Targets
            //------------------------------------------------------------
            rtDiffuseG = new RenderTarget2D(bxGame.device, bxGame.device.PresentationParameters.BackBufferWidth, bxGame.device.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            // All three G-buffers match the back buffer in size and use SurfaceFormat.Color, so
            // each of them has 8 bits per channel.
            rtNormalG = new RenderTarget2D(bxGame.device, bxGame.device.PresentationParameters.BackBufferWidth, bxGame.device.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            rtDepthG = new RenderTarget2D(bxGame.device, bxGame.device.PresentationParameters.BackBufferWidth, bxGame.device.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            // Each light binds rtShading again and adds to what the lights before it left there.
            rtShading = new RenderTarget2D(bxGame.device, bxGame.device.PresentationParameters.BackBufferWidth, bxGame.device.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            // The shadow map is a single-channel float target of iShadowMapResolution squared. It
            // has no PreserveContents, and each shadow pass clears it anyway.
            rtShadowSM = new RenderTarget2D(bxGame.device, iShadowMapResolution, iShadowMapResolution, false, SurfaceFormat.Single, DepthFormat.Depth24);
            //------------------------------------------------------------
            // Sphere for SpotLights
            //------------------------------------------------------------
            sphereModel = bxGame.content.Load<Model>("models\\sphere");
            //------------------------------------------------------------
            // Get HalfPixel for deferred shading
            //------------------------------------------------------------
            halfPixel = new Vector2(0.5f / Convert.ToSingle(bxGame.device.PresentationParameters.BackBufferWidth), 0.5f / Convert.ToSingle(bxGame.device.PresentationParameters.BackBufferHeight));
            // With 512 this gives 0.0009765625 on both axes.
            halfPixelShadow = new Vector2(0.5f / Convert.ToSingle(iShadowMapResolution), 0.5f / Convert.ToSingle(iShadowMapResolution));

            //------------------------------------------------------------
            // Init Effect constants
            //------------------------------------------------------------
            fxSpotLightSM.Parameters["p_f_ShadowMapSize"].SetValue(iShadowMapResolution);
            fxSpotLightSM.Parameters["p_v2_HalfPixel"].SetValue(halfPixel);
            fxSpotLightSM.Parameters["p_v2_HalfPixelShadow"].SetValue(halfPixelShadow);

            fxDirectionalLightSM.Parameters["p_f_ShadowMapSize"].SetValue(iShadowMapResolution);
            fxDirectionalLightSM.Parameters["p_v2_HalfPixel"].SetValue(halfPixel);
            fxDirectionalLightSM.Parameters["p_v2_HalfPixelShadow"].SetValue(halfPixelShadow);

            fxDeferredCombineSM.Parameters["p_v2_HalfPixel"].SetValue(halfPixel);

            // The effects get the shadow flag only here, not on each frame.
            fxSpotLightSM.Parameters["p_b_EnableShadows"].SetValue(bEnableShadows);
            fxDirectionalLightSM.Parameters["p_b_EnableShadows"].SetValue(bEnableShadows);

           Initialize();
        }

        /// <summary>
        /// The order matters. RenderScene fills the G-buffers and rtShading, Combine reads them
        /// with full ambient (1.0), and DrawToScreen runs last.
        /// </summary>
        public override void Render(int inScene, bxFPSCamera inCamera) {
            RenderScene(inScene, inCamera);
            Combine(1.0f);
            DrawToScreen();
        }

        public override void RenderScene(int inScene, bxFPSCamera inCamera) {
            bxGame.device.SetRenderTargets(rtDiffuseG, rtNormalG, rtDepthG);
            // Clear(Color) clears all three bound targets to black and also clears depth and
            // stencil.
            bxGame.device.Clear(Color.Black);

            // Geometry uses depth testing, opaque writes and counter-clockwise culling.
            // BeginLights later changes these states and EndLights restores them.
            bxGame.device.DepthStencilState = DepthStencilState.Default;
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;
            bxGame.device.BlendState = BlendState.Opaque;
            bxGame.sceneManager.scenes[inScene].RenderGeometry(inCamera);
            bxGame.sceneManager.scenes[inScene].RenderSkySphere(inCamera);

            // The G-buffers are unbound here so that BeginLights can bind them as textures.
            bxGame.device.SetRenderTarget(null);
            BeginLights(inCamera);
            // Each spot light's shadow pass runs just before that light is drawn, because all of
            // them share rtShadowSM. Directional lights have no shadow pass in this loop.
            for(int i = 0; i < bxGame.sceneManager.scenes[inScene].sceneBsps.Count; i ++) {
                for(int s = 0; s < bxGame.sceneManager.scenes[inScene].sceneBsps[i].spotLights.Count; s ++) {
                RenderSpotLightShadowsSM(bxGame.sceneManager.scenes[inScene].sceneBsps[i].spotLights[s], inScene);
                DrawSpotLightSM(bxGame.sceneManager.scenes[inScene].sceneBsps[i].spotLights[s]);
                }
                for (int d = 0; d < bxGame.sceneManager.scenes[inScene].sceneBsps[i].directionalLights.Count; d++)
                {
                    DrawDirectionalLightSM(bxGame.sceneManager.scenes[inScene].sceneBsps[i].directionalLights[d]);
                }
            }
            EndLights();
        }

        /// <summary>
        /// Must run before any Draw*LightSM call. It stores the camera those calls use and arms
        /// bFirstLight so the first light clears rtShading. With no lights at all, EndLights
        /// clears it.
        /// </summary>
        public void BeginLights(bxFPSCamera inCamera) {
            camera = inCamera;
            bFirstLight = true;
            BlendState bs = new BlendState();
            bs.AlphaBlendFunction = BlendFunction.Add;
            bs.AlphaSourceBlend = Blend.One;
            bs.AlphaDestinationBlend = Blend.One;

            bxGame.device.BlendState = bs;
            bxGame.device.DepthStencilState = DepthStencilState.None;

            fxSpotLightSM.Parameters["p_tx_Diffuse"].SetValue(rtDiffuseG);
            fxSpotLightSM.Parameters["p_tx_Normal"].SetValue(rtNormalG);
            fxSpotLightSM.Parameters["p_tx_Depth"].SetValue(rtDepthG);
            fxSpotLightSM.Parameters["p_v3_CameraPosition"].SetValue(camera.Position);
            // This inverse is worked out once per frame and shared by every spot light. The
            // directional effect gets only the inverse view.
            fxSpotLightSM.Parameters["p_mtx_InverseCameraViewProjection"].SetValue(Matrix.Invert(camera.viewMatrix * camera.projectionMatrix));

            fxDirectionalLightSM.Parameters["p_tx_Diffuse"].SetValue(rtDiffuseG);
            fxDirectionalLightSM.Parameters["p_tx_Normal"].SetValue(rtNormalG);
            fxDirectionalLightSM.Parameters["p_tx_Depth"].SetValue(rtDepthG);
            fxDirectionalLightSM.Parameters["p_v3_CameraPosition"].SetValue(camera.Position);
            fxDirectionalLightSM.Parameters["p_mtx_InverseCameraView"].SetValue(Matrix.Invert(camera.viewMatrix));

            fxSpotLightSM.Parameters["p_f_FarClip"].SetValue(camera.FarPlane);
            
        }

        /// <summary>
        /// Returns at once while shadows are off. Otherwise it clears the map to white with depth 1
        /// and renders the scene's shadow casters for this light. RenderScene does not call it.
        /// </summary>
        public void RenderDirectionalShadowsSM(bxDeferredDirectionalLight inLight, int inScene)
        {
            if (!bEnableShadows) return;
            
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            bxGame.device.SetRenderTarget(rtShadowSM);
            bxGame.device.DepthStencilState = DepthStencilState.Default;
            bxGame.device.BlendState = BlendState.Opaque;

            bxGame.device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1, 0);

            bxGame.sceneManager.scenes[inScene].RenderShadows(inLight);

            bxGame.device.SetRenderTarget(null);
        }

        /// <summary>
        /// Draws one directional light as a quad covering the whole view into rtShading.
        /// BlendState.AlphaBlend gives source + destination × (1 − source alpha), so whether
        /// earlier lights survive depends on the alpha this effect writes.
        /// </summary>
        public void DrawDirectionalLightSM(bxDeferredDirectionalLight inLight)
        {
            bxGame.device.BlendState = BlendState.AlphaBlend;
            bxGame.device.DepthStencilState = DepthStencilState.None;
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            
            bxGame.device.SetRenderTarget(rtShading);
            if (bFirstLight)
            {
                // Only the first light of the frame clears rtShading. rtShading uses
                // PreserveContents, so later lights draw over what it already holds.
                bxGame.device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1, 0);
                bFirstLight = false;
            }

            // The world matrix is the identity because fsQuad3D already places its vertices in
            // world space.
            fxDirectionalLightSM.Parameters["p_mtx_WorldCameraViewProjection"].SetValue(Matrix.Identity * camera.viewMatrix * camera.projectionMatrix);
            fxDirectionalLightSM.Parameters["p_mtx_WorldCameraView"].SetValue(Matrix.Identity * camera.viewMatrix);
            fxDirectionalLightSM.Parameters["p_mtx_LightViewProjection"].SetValue(inLight.View * inLight.Projection);
            fxDirectionalLightSM.Parameters["p_mtx_LightView"].SetValue(inLight.View);

            fxDirectionalLightSM.Parameters["p_f3_LightColor"].SetValue(inLight.color.ToVector3());
            fxDirectionalLightSM.Parameters["p_v3_LightDirection"].SetValue(inLight.direction);
            
            if (bEnableShadows)
            {
                fxDirectionalLightSM.Parameters["p_tx_ShadowSM"].SetValue(rtShadowSM);
            }
            else 
            {
                fxDirectionalLightSM.Parameters["p_tx_ShadowSM"].SetValue(txShadowDefault);
            }
            fxDirectionalLightSM.Techniques[0].Passes[0].Apply();
            
             // The quad lies halfway between the camera's near and far planes, so it covers the
             // whole view.
             fsQuad3D.Draw(camera);
             bxGame.device.SetRenderTarget(null);
        }

        /// <summary>
        /// The light's intensity serves as its range: it is the far plane of the light's projection
        /// and the value of p_f_LightIntensity. The DeferredShadow pass is applied before the
        /// scene's shadow casters are drawn.
        /// </summary>
        public void RenderSpotLightShadowsSM(bxDeferredSpotLight inLight, int inScene)
        {
            if (!bEnableShadows) return;
                    
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            bxGame.device.SetRenderTarget(rtShadowSM);
            bxGame.device.DepthStencilState = DepthStencilState.Default;
            bxGame.device.BlendState = BlendState.Opaque;

            fxSpotLightShadowSM.Parameters["p_f_LightIntensity"].SetValue(inLight.intensity);
            lightClip = inLight.intensity;
            // The target is cleared to white and depth to 1 before the casters are drawn.
            bxGame.device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1, 0);
            fxSpotLightShadowSM.Techniques["DeferredShadow"].Passes[0].Apply();

            bxGame.sceneManager.scenes[inScene].RenderShadows(inLight);

            bxGame.device.SetRenderTarget(null);
        }


        public void DrawSpotLightSM(bxDeferredSpotLight inLight)
        {
            bxGame.device.BlendState = BlendState.Additive;
            
            // A new state is built on every call. ColorSourceBlend keeps its default of One, so
            // both colour and alpha end up as source + destination.
            BlendState bs = new BlendState();
            bs.AlphaBlendFunction = BlendFunction.Add;
            bs.AlphaSourceBlend = Blend.One;
            bs.AlphaDestinationBlend = Blend.One;
            // Colour is added too, so each spot light adds to the lighting before it.
            bs.ColorDestinationBlend = Blend.One;

            bxGame.device.BlendState = bs;
            bxGame.device.DepthStencilState = DepthStencilState.None;
            bxGame.device.RasterizerState = RasterizerState.CullNone;

            bxGame.device.SetRenderTarget(rtShading);
            if (bFirstLight)
            {
                bxGame.device.Clear(Color.Transparent);
                bFirstLight = false;
            }
            
            // The sphere is scaled to 1.1 times the intensity and then moved to the light. For
            // example, intensity 10 scales the sphere mesh by 11, just past the projection's far
            // plane of 10.
            Matrix wMatrix = Matrix.CreateScale(inLight.intensity * 1.1f) * Matrix.CreateTranslation(inLight.position);
            fxSpotLightSM.Parameters["p_mtx_WorldCameraViewProjection"].SetValue(wMatrix * camera.viewMatrix * camera.projectionMatrix);
            fxSpotLightSM.Parameters["p_mtx_WorldCameraView"].SetValue(wMatrix * camera.viewMatrix);
            fxSpotLightSM.Parameters["p_mtx_World"].SetValue(wMatrix);
            fxSpotLightSM.Parameters["p_mtx_LightViewProjection"].SetValue(inLight.View * inLight.Projection);
            fxSpotLightSM.Parameters["p_mtx_LightView"].SetValue(inLight.View);
            fxSpotLightSM.Parameters["p_f3_LightColor"].SetValue(inLight.color.ToVector3());
            fxSpotLightSM.Parameters["p_v3_LightPosition"].SetValue(inLight.position);
            fxSpotLightSM.Parameters["p_v3_LightDirection"].SetValue(inLight.direction);
            fxSpotLightSM.Parameters["p_f_LightIntensity"].SetValue(inLight.intensity);
            // This gives the depth preview effect the light's range. ShowBuffers sets it back to
            // camera.FarPlane before it draws the depth thumbnail.
            fxDepthPreview.Parameters["p_f_FarClip"].SetValue(inLight.intensity);
            // The cone parameter gets ShadowAngle, which is the cosine of half the cone. A 60°
            // cone gives cos 30°, about 0.866.
            fxSpotLightSM.Parameters["p_f_LightConeAngle"].SetValue(inLight.ShadowAngle);
            fxSpotLightSM.Parameters["p_f_LightConeDecay"].SetValue(inLight.coneDecay);
            if (bEnableShadows)
            {
                fxSpotLightSM.Parameters["p_tx_ShadowSM"].SetValue(rtShadowSM);
            }
            else
            {
                fxSpotLightSM.Parameters["p_tx_ShadowSM"].SetValue(txShadowDefault);
            }

            fxSpotLightSM.Techniques[0].Passes[0].Apply();
            // The spot effect is applied once, and then every mesh part of the sphere is drawn
            // with it; the model's own effects are never used.
            foreach (ModelMesh mm in sphereModel.Meshes)
            {
                foreach (ModelMeshPart mmp in mm.MeshParts)
                {
                    bxGame.device.SetVertexBuffer(mmp.VertexBuffer);
                    bxGame.device.Indices = mmp.IndexBuffer;
                    bxGame.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, mmp.VertexOffset, 0, mmp.NumVertices, mmp.StartIndex, mmp.PrimitiveCount);
                }
            }
            
            bxGame.device.SetRenderTarget(null);
        }

        /// <summary>
        /// Clears rtShading if no light did, then restores the opaque blend and back-face culling
        /// that geometry passes expect after the light passes changed them.
        /// </summary>
        public void EndLights()
        {
            if (bFirstLight)
            {
                bxGame.device.SetRenderTarget(rtShading);
                bxGame.device.Clear(Color.Transparent);
                bxGame.device.SetRenderTarget(null);
            }
            bxGame.device.BlendState = BlendState.Opaque;
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Writes into rtPostProcess[iPPindex] with a 2D quad covering the whole target, reading
        /// diffuse, normal and shading. Render passes 1.0 as the ambient value.
        /// </summary>
        public void Combine(float inAmbient)
        {
            bxGame.device.SetRenderTarget(rtPostProcess[iPPindex]);

            fxDeferredCombineSM.Parameters["p_tx_Diffuse"].SetValue(rtDiffuseG);
            fxDeferredCombineSM.Parameters["p_tx_Normal"].SetValue(rtNormalG);
            
            fxDeferredCombineSM.Parameters["p_tx_Shading"].SetValue(rtShading);

            fxDeferredCombineSM.Parameters["p_f_AmbientLight"].SetValue(inAmbient);
            

            fxDeferredCombineSM.Techniques[0].Passes[0].Apply();
            fsQuad.Draw();
            bxGame.device.SetRenderTarget(null);
        }

        /// <summary>
        /// Does the same as Combine, then draws the scene's wireframe on top while the same target
        /// is still bound.
        /// </summary>
        public void CombineWireframe(float inAmbient, int inScene, bxFPSCamera inCamera)
        {
            bxGame.device.SetRenderTarget(rtPostProcess[iPPindex]);

            fxDeferredCombineSM.Parameters["p_tx_Diffuse"].SetValue(rtDiffuseG);
            fxDeferredCombineSM.Parameters["p_tx_Normal"].SetValue(rtNormalG);

            fxDeferredCombineSM.Parameters["p_tx_Shading"].SetValue(rtShading);

            fxDeferredCombineSM.Parameters["p_f_AmbientLight"].SetValue(inAmbient);


            fxDeferredCombineSM.Techniques[0].Passes[0].Apply();
            fsQuad.Draw();
            bxGame.sceneManager.scenes[inScene].RenderWireframe(inCamera);
            bxGame.device.SetRenderTarget(null);
        }

        /// <summary>
        /// Draws debug thumbnails at fixed pixel positions in a row at y = 566. With shadows on,
        /// they reach x = 1218 and y = 710.
        /// </summary>
        public void ShowBuffers()
        {
            bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            
            //set buffers
            rectRT = new Rectangle(10, 566, 256, 144);
            bxGame.spriteBatch.Draw(rtDiffuseG, rectRT, Color.White);
            rectRT = new Rectangle(276, 566, 256, 144);
            bxGame.spriteBatch.Draw(rtNormalG, rectRT, Color.White);
            rectRT = new Rectangle(808, 566, 256, 144);
            bxGame.spriteBatch.Draw(rtShading, rectRT, Color.White);
            bxGame.spriteBatch.End();

            //set depth
            bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            fxDepthPreview.CurrentTechnique.Passes[0].Apply();
            if (bEnableShadows)
            {
                rectRT = new Rectangle(1074, 566, 144, 144);
                bxGame.spriteBatch.Draw(rtShadowSM, rectRT, Color.White);                
            }
            else 
            {
                rectRT = new Rectangle(1024, 566, 144, 144);
            }
            fxDepthPreview.Parameters["p_f_FarClip"].SetValue(camera.FarPlane);
            // The pass is applied again with the camera's far plane because the shadow thumbnail
            // above was drawn while p_f_FarClip still held the last spot light's intensity.
            fxDepthPreview.CurrentTechnique.Passes[0].Apply();
            
            rectRT = new Rectangle(542, 566, 256, 144);
            bxGame.spriteBatch.Draw(rtDepthG, rectRT, Color.White);
            bxGame.spriteBatch.End();
        }

        /// <summary>
        /// The same cube map is set as the G-buffer effect's cube map and the sky sphere's sky box.
        /// </summary>
        public override void SetCubemap(ref TextureCube txCubemap)
        {
            fxDeferredRenderBuffers.Parameters["p_tx_Cubemap"].SetValue(txCubemap);
            fxDeferredSkySphere.Parameters["p_tx_SkyBox"].SetValue(txCubemap);
        }

        
    }
}
