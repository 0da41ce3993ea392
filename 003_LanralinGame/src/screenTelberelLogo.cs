/*
 * Plays a timed logo intro: a textured logo quad in front of three larger splatter quads at
 * increasing depth, filmed by a camera that drifts while colour fades are driven by the inherited
 * timer fTimer. Initialize starts a shuffled playlist, builds the quads, colours and bloom preset,
 * and LoadContent creates the textures and effect that Draw needs. Update widens the camera's Fov
 * over time and, once fTimer passes 9000, deactivates this screen and activates screens[20]. Draw
 * renders only when state is 1, passing the frame through the render manager's start, end,
 * post-process and present calls.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Lanralin.Engine;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

namespace Lanralin.Game
{
    class screenTelberelLogo : bxScreen
    {
        /// <summary>
        /// Draw moves this camera every frame with LookAt toward a fixed target, and Update sets
        /// its Fov.
        /// </summary>
        bxFPSCamera camera;

        /// <summary>
        /// Created in LoadContent and shared by all four quads; its texture and diffuse colour are
        /// rewritten before each draw.
        /// </summary>
        BasicEffect effect;

        Texture2D telberelLogo;
        Texture2D splatter1;
        Texture2D splatter2;
        Texture2D splatter3;

        /// <summary>
        /// Each quad's four vertices run top-left, top-right, bottom-left, bottom-right, so a
        /// two-triangle strip covers it with UVs spanning the whole texture.
        /// </summary>
        VertexPositionTexture[] telberelLogoVerts;
        VertexPositionTexture[] splatter1Verts;
        VertexPositionTexture[] splatter2Verts;
        VertexPositionTexture[] splatter3Verts;

        bxHSB introColor;
        bxHSB backgroundColor;
        bxHSB splatterColor;
        bxHSB logoColor;
        bxHSB logoOrangeColor;

        public override void Initialize()
        {
            isActive   = true;
            stopDraw   = true;
            stopUpdate = true;

            // Queues four songs by name, shuffles them and starts playback as the screen
            // initializes.
            bxGame.soundManager.Add("1");
            bxGame.soundManager.Add("2");
            bxGame.soundManager.Add("3");
            bxGame.soundManager.Add("4");
            bxGame.soundManager.Shuffle();
            bxGame.soundManager.PlaySong();

            // Telberel Logo
            telberelLogoVerts = new VertexPositionTexture[4];
            // The logo quad is 512 by 128 units, centred on the origin at z = 0, in front of every
            // splatter.
            telberelLogoVerts[0] = new VertexPositionTexture(new Vector3(-256,  64, 0), new Vector2(0, 0));
            telberelLogoVerts[1] = new VertexPositionTexture(new Vector3( 256,  64, 0), new Vector2(1, 0));
            telberelLogoVerts[2] = new VertexPositionTexture(new Vector3(-256, -64, 0), new Vector2(0, 1));
            telberelLogoVerts[3] = new VertexPositionTexture(new Vector3( 256, -64, 0), new Vector2(1, 1));

            // Splatter1
            splatter1Verts = new VertexPositionTexture[4];
            // Splatters are 1024 by 512 and sit behind the logo at z = -40, -80 and -120, so the
            // moving camera sees them shift against one another.
            splatter1Verts[0] = new VertexPositionTexture(new Vector3(-512, 256, -40), new Vector2(0, 0));
            splatter1Verts[1] = new VertexPositionTexture(new Vector3( 512, 256, -40), new Vector2(1, 0));
            splatter1Verts[2] = new VertexPositionTexture(new Vector3(-512,-256, -40), new Vector2(0, 1));
            splatter1Verts[3] = new VertexPositionTexture(new Vector3( 512,-256, -40), new Vector2(1, 1));

            // Splatter2
            splatter2Verts = new VertexPositionTexture[4];
            splatter2Verts[0] = new VertexPositionTexture(new Vector3(-512, 256, -80), new Vector2(0, 0));
            splatter2Verts[1] = new VertexPositionTexture(new Vector3( 512, 256, -80), new Vector2(1, 0));
            splatter2Verts[2] = new VertexPositionTexture(new Vector3(-512,-256, -80), new Vector2(0, 1));
            splatter2Verts[3] = new VertexPositionTexture(new Vector3( 512,-256, -80), new Vector2(1, 1));

            // Splatter3
            splatter3Verts = new VertexPositionTexture[4];
            splatter3Verts[0] = new VertexPositionTexture(new Vector3(-512, 256, -120), new Vector2(0, 0));
            splatter3Verts[1] = new VertexPositionTexture(new Vector3( 512, 256, -120), new Vector2(1, 0));
            splatter3Verts[2] = new VertexPositionTexture(new Vector3(-512,-256, -120), new Vector2(0, 1));
            splatter3Verts[3] = new VertexPositionTexture(new Vector3( 512,-256, -120), new Vector2(1, 1));

            // Camera
            camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(200, 40, 400), 1, 0, 0);

            // Colors
            backgroundColor = new bxHSB(0, 0, 0);
            // Splatters use the 0.5 value and the logo the 1 value; logoOrangeColor is the tint
            // the logo fades into from fTimer 6000.
            splatterColor = new bxHSB(0, 0, 0.5f);
            logoColor = new bxHSB(0, 0, 1);
            logoOrangeColor = new bxHSB(37, 1, 1);

            // RenderManager
            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[5];

            // Colors
            introColor = new bxHSB(backgroundColor.H, 0, 1);
        }

        public override void LoadContent()
        {
            // Draw reads these four textures and the effect, so LoadContent must run before the
            // first Draw in state 1.
            telberelLogo = bxGame.content.Load<Texture2D>(@"textures\telberellogo\telberellogo");
            splatter1 = bxGame.content.Load<Texture2D>(@"textures\telberellogo\splatter1");
            splatter2 = bxGame.content.Load<Texture2D>(@"textures\telberellogo\splatter2");
            splatter3 = bxGame.content.Load<Texture2D>(@"textures\telberellogo\splatter3");

            effect = new BasicEffect(bxGame.device);
            // With lighting and vertex colour off, each pixel is the sampled texture times
            // DiffuseColor alone, which is what the fades in Draw rely on.
            effect.LightingEnabled   = false;
            effect.TextureEnabled    = true;
            effect.VertexColorEnabled = false;
        }

        public override void UnloadContent()
        {
            // Unload receives the same four textures, each path given a Content\ prefix.
            bxGame.content.Unload(@"Content\textures\telberellogo\telberellogo");
            bxGame.content.Unload(@"Content\textures\telberellogo\splatter1");
            bxGame.content.Unload(@"Content\textures\telberellogo\splatter2");
            bxGame.content.Unload(@"Content\textures\telberellogo\splatter3");
        }

        public override void Update()
        {
            base.Update();

            // Only state 1 has behaviour; in any other state the Fov stays fixed and the hand-off
            // never happens.
            switch (state)
            {
                // Telberel Footage
                case 1:
                    // Fov grows linearly with the timer: 0.01 at fTimer 0, 30.01 at 3000 and 90.01
                    // at 9000.
                    camera.Fov = (fTimer + 1) / 100;

                    // 9000 is where the orange logo fade in Draw reaches zero, so the hand-off
                    // follows a fully faded logo.
                    if (fTimer > 9000f)
                    {
                        // This screen hands on to the menu, which the copyright screen added at
                        // 20.
                        IsActive = false;
                        bxGame.screenManager.screens[20].IsActive = true;
                    }
                break;
            }
        }

        public override void Draw()
        {
            // The sky is updated and used as the clear colour before the state check, so this runs
            // in every state.
            Positron.UpdateSky();
            bxGame.device.Clear(Positron.SkyColour);

            switch (state)
            {
                // Telberel Footage
                case 1:
                    bxGame.renderManager.Start();

                    // Clamp stops sampling at UV 0 and 1 from wrapping to the opposite edge;
                    // non-premultiplied blending takes alpha from the texture times DiffuseColor,
                    // and multiplying a Color by a float also scales its alpha.
                    bxGame.graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                    bxGame.device.BlendState = BlendState.NonPremultiplied;

                    // The eye moves linearly from (500, 250, 100) at fTimer 0 to (0, 0, 400) at
                    // 7000, straight in front of the target (0, 0, -200), and keeps going,
                    // reaching about (-143, -71, 486) at 9000.
                    camera.LookAt(new Vector3(500 - 0.0714285751f * fTimer, 250 -0.0357142873f * fTimer, 100 + 0.0428571440f * fTimer), new Vector3(0, 0, -200));
                    // Identity world matrix because the quad vertices are already in world
                    // coordinates.
                    effect.Parameters["WorldViewProj"].SetValue(camera.WorldViewProjection(Matrix.Identity));

                    // Splatter3
                    Color splat1Color;
                    // Each splatter ramps up at 0.0002 per unit to 1.0 at 5000, then down at
                    // 0.0005 per unit to 0 at 7000, e.g. 0.5 at 2500 and 0.5 again at 6000; this
                    // farthest one is scaled by 0.33, the middle one by 0.66 and the nearest by 1.
                    if (fTimer < 5000f)
                    {
                        splat1Color = splatterColor.Color * 0.33f * (0.0002f * fTimer);
                    }
                    else if (fTimer < 7000f)
                    {
                        splat1Color = splatterColor.Color * 0.33f * (0.0005f * (7000f - fTimer));
                    }
                    else
                    {
                        splat1Color = Color.Transparent;
                    }
                    // Quads are drawn farthest first (z -120, -80, -40, then the logo at 0), so
                    // each nearer one blends over those behind it.
                    effect.Parameters["Texture"].SetValue(splatter3);
                    effect.Parameters["DiffuseColor"].SetValue(splat1Color.ToVector4());
                    // Apply must come after the parameter changes so this draw uses the new
                    // texture and colour.
                    effect.CurrentTechnique.Passes[0].Apply();
                    // Four strip vertices form two triangles, hence a primitive count of 2.
                    bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, splatter3Verts, 0, 2);

                    // Splatter2
                    Color splat2Color;
                    if (fTimer < 5000f)
                    {
                        splat2Color = splatterColor.Color * 0.66f * (0.0002f * fTimer);
                    }
                    else if (fTimer < 7000f)
                    {
                        splat2Color = splatterColor.Color * 0.66f * (0.0005f * (7000f - fTimer));
                    }
                    else
                    {
                        splat2Color = Color.Transparent;
                    }
                    effect.Parameters["Texture"].SetValue(splatter2);
                    effect.Parameters["DiffuseColor"].SetValue(splat2Color.ToVector4());
                    effect.CurrentTechnique.Passes[0].Apply();
                    bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, splatter2Verts, 0, 2);

                    // Splatter1
                    Color splat3Color;
                    if (fTimer < 5000f)
                    {
                        splat3Color = splatterColor.Color * (0.0002f * fTimer);
                    }
                    else if (fTimer < 7000f)
                    {
                        splat3Color = splatterColor.Color * (0.0005f * (7000f - fTimer));
                    }
                    else
                    {
                        splat3Color = Color.Transparent;
                    }
                    effect.Parameters["Texture"].SetValue(splatter1);
                    effect.Parameters["DiffuseColor"].SetValue(splat3Color.ToVector4());
                    effect.CurrentTechnique.Passes[0].Apply();
                    bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, splatter1Verts, 0, 2);

                    // Telberel Logo
                    if (fTimer < 6000f)
                    {
                        // Draw Telberel in white
                        Color col1 = logoColor.Color;
                        effect.Parameters["Texture"].SetValue(telberelLogo);
                        // The white logo scales linearly with the timer, reaching full colour at
                        // 3000 and about twice that, components near 2, just before 6000.
                        effect.Parameters["DiffuseColor"].SetValue((col1.ToVector4() / 3000f) * fTimer);
                        effect.CurrentTechnique.Passes[0].Apply();
                        bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, telberelLogoVerts, 0, 2);
                    }
                    else if (fTimer < 7000f)
                    {
                        // From 6000 to 7000 the white logo fades from 1 to 0 while the orange copy
                        // below fades from 0 to 1 over the same quad, so the two crossfade.
                        Color col1 = logoColor.Color * (0.001f * (7000f - fTimer));
                        effect.Parameters["Texture"].SetValue(telberelLogo);
                        effect.Parameters["DiffuseColor"].SetValue(col1.ToVector4());
                        effect.CurrentTechnique.Passes[0].Apply();
                        bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, telberelLogoVerts, 0, 2);
                    }

                    // Telberel Logo Orange
                    if (fTimer >= 6000f)
                    {
                        if (fTimer < 7000f)
                        {
                            Color col1 = logoOrangeColor.Color * (0.001f * (fTimer - 6000f));
                            effect.Parameters["Texture"].SetValue(telberelLogo);
                            effect.Parameters["DiffuseColor"].SetValue(col1.ToVector4());
                            effect.CurrentTechnique.Passes[0].Apply();
                            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, telberelLogoVerts, 0, 2);
                        }
                        else if (fTimer < 8000f)
                        {
                            // Orange holds at full strength from 7000 to 8000.
                            Color col1 = logoOrangeColor.Color;
                            effect.Parameters["Texture"].SetValue(telberelLogo);
                            effect.Parameters["DiffuseColor"].SetValue(col1.ToVector4());
                            effect.CurrentTechnique.Passes[0].Apply();
                            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, telberelLogoVerts, 0, 2);
                        }
                        else
                        {
                            // Orange fades from 1 at 8000 to 0 at 9000, the same point at which
                            // Update hands off.
                            Color col1 = logoOrangeColor.Color * (0.001f * (9000f - fTimer));
                            effect.Parameters["Texture"].SetValue(telberelLogo);
                            effect.Parameters["DiffuseColor"].SetValue(col1.ToVector4());
                            effect.CurrentTechnique.Passes[0].Apply();
                            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, telberelLogoVerts, 0, 2);
                        }
                    }

                    // After all quads are drawn, End closes the scene, PostProcess runs the chain
                    // whose slot 0 Initialize set to bloom preset 5, and DrawToScreen presents the
                    // result.
                    bxGame.renderManager.End();
                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();
                    break;
            }
        }
    }
}
