/*
 * Drives a bike forward on the XZ plane, turns it in small per-frame steps, leaves a wall-like
 * trail behind it and handles crashes. Update moves the bike through Drive and then eases the
 * camera. Drive sets Position, and the Position setter rebuilds the world matrices of all six
 * models. UpdateTrail then rewrites the live end of the trail. Each Steer call commits a corner to
 * both the trail vertex strip and the 2D point list that CheckCollision tests against. A Collided
 * method starts a crash, after which Update shrinks collisionScale and RenderTrail sinks,
 * brightens and finally hides the trail while firing particles; Reset must run before any trail
 * appears, because the constructor leaves bTrailEnabled false.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Lanralin.Engine;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using Range = ProjectMercury.Range;
#endregion

namespace Lanralin.Game
{
    public class bxBike : bxRenderable
    {
        /// <summary>
        /// Amount collisionScale drops per unit of bxGame.deltaTime after a crash; at 0.001 the
        /// scale goes from 1 to 0 over 1000 units of deltaTime.
        /// </summary>
        public float collisionScaleRate = 0.001f;
        /// <summary>
        /// Upper bound on the random height of crash particle spawns, multiplied by collisionScale
        /// so the spawns sink along with the trail.
        /// </summary>
        private float fTrailMax = 9f;

        public bxHSB hsbColor;
        /// <summary>
        /// Darker variant of the colour, used to tint the flipped model copies.
        /// </summary>
        public bxHSB hsbColorR;
        public bxHSB hsbTrail;

        private bxObjModel objBody;
        private bxObjModel objFrontWheel;
        private bxObjModel objRearWheel;

        /// <summary>
        /// Copies of the body and wheels drawn rotated half a turn about Z, so they hang upside
        /// down beneath the bike with the darker tint.
        /// </summary>
        private bxObjModel objBodyR;
        private bxObjModel objFrontWheelR;
        private bxObjModel objRearWheelR;

        public bool collided;
        /// <summary>
        /// Runs from 1 at a crash toward 0; RenderTrail uses it as the trail's vertical scale and
        /// stops drawing once it is at or below 0.
        /// </summary>
        public float collisionScale;
        public bool ai;
        /// <summary>
        /// The constructor never sets this, so it stays false until Reset. While it is false,
        /// neither UpdateTrail nor Steer adds to the trail, and RenderTrail draws nothing.
        /// </summary>
        public bool bTrailEnabled;

        /// <summary>
        /// Triangle-strip vertices of the trail; UpdateTrail writes up to index iTrailIndex + 3, so
        /// the 30000 slots bound how many corners one trail can hold.
        /// </summary>
        private VertexPositionTexture[] vpntTrail;
        /// <summary>
        /// Trail corner points as (X, Z); the entry at iTrailLines is the open tail point rewritten
        /// every frame, and the entries before it are frozen corners.
        /// </summary>
        private Vector2[] v2TrailLines;
        private int iTrailLines;
        /// <summary>
        /// Kept equal to iTrailIndex; RenderTrail draws iTrailTriangles + 2 triangles, which covers
        /// the committed vertices plus the four live ones.
        /// </summary>
        private int iTrailTriangles;
        /// <summary>
        /// Index of the first of the four live vertices that UpdateTrail rewrites each frame; it
        /// advances by 2 for each committed corner.
        /// </summary>
        private int iTrailIndex;
        public bxTexture txTrail, txTrailClouds;

        /// <summary>
        /// Wheel spin angle, grown by Drive and applied only when UpdateMatrices next runs.
        /// </summary>
        private float wheelRotation;

        public Vector3 v3Position = Vector3.Zero;
        public Vector3 Position
        {
            get { return v3Position; }
            set { v3Position = value; UpdateMatrices(); }
        }

        private float fRotation;
        public float Rotation
        {
            get { return fRotation; }
            set
            {
                fRotation = value;

                // Forward.Y and Left.Y keep their initial 0, so both vectors stay flat. At
                // rotation 0, Forward is (0, 0, 1) and Left is (1, 0, 0); in general Left is (cos
                // r, 0, -sin r).
                Forward.X = (float)Math.Sin(fRotation);
                Forward.Z = (float)Math.Cos(fRotation);

                Left.X = (float)Math.Sin(fRotation + MathHelper.PiOver2);
                Left.Z = (float)Math.Cos(fRotation + MathHelper.PiOver2);

                UpdateMatrices();
            }
        }

        public Vector3 Forward = Vector3.Forward;
        public Vector3 Left = Vector3.Left;

        /// <summary>
        /// Angle still to be turned, consumed by Drive one step at a time; null means no turn is
        /// pending. It starts at 0 rather than null, and 0 matches none of Drive's branches, so
        /// front sparks keep firing until the first Turn completes.
        /// </summary>
        private float? turning = 0;

        /// <summary>
        /// cameraLerp is the eased blend from the start pair (cameraLerpPosition, cameraLerpTarget)
        /// toward the targets; cameraLerpMult is the linear progress that UpdateCamera advances and
        /// eases into cameraLerp.
        /// </summary>
        private float cameraLerp = 1f;
        private float cameraLerpMult = 1f;
        private Vector3 cameraLerpPosition = Vector3.Zero;
        private Vector3 cameraLerpTarget = Vector3.Zero;

        private positronBike.State state;

        private SoundEffect sfxDrive, sfxCrashWall, sfxCrashTrail, sfxTurn;
        private SoundEffectInstance sfxiDrive, sfxiCrashWall, sfxiCrashTrail;
        public bool driving;

        private ParticleEffect peExplosion, peTrail;

        public Vector3 cameraTargetPoint = Vector3.Zero;
        public Vector3 cameraPoint = Vector3.Zero;

        public Vector3 cameraTargetPosition = Vector3.Zero;
        public Vector3 cameraPosition = Vector3.Zero;

        public positronBike settings;

        public bool visible = true;

        public positronCameras selectedCamera = positronCameras.Default;
        public positronCameras currentCamera = positronCameras.Default;

        private static float distance1, distance2, distance3;

        public bool silent;

        /// <summary>
        /// Bike position as (X, Z) at the last UpdateTrail; Steer moves the newest committed vertex
        /// pair to this point.
        /// </summary>
        private Vector2 v2Last = Vector2.Zero;

        #region Constructor

        /// <summary>
        /// bike indexes positronBike.Bikes for the model and handling, and colour indexes
        /// positronBike.Colors for the hue. The models must exist before Position is set, because
        /// its setter calls UpdateMatrices on all six of them.
        /// </summary>
        public bxBike(int bike, int colour)
        {
            settings = positronBike.Bikes[bike];

            float iColour = positronBike.Colors[colour];

            hsbColor = new bxHSB(iColour, 1f, 1f);
            hsbColorR = new bxHSB(iColour, 0.5f, 0.5f);
            hsbTrail = new bxHSB(iColour, 1f, 1f);

            vpntTrail = new VertexPositionTexture[30000];
            v2TrailLines = new Vector2[30000];

            txTrail = new bxTexture("textures\\bikes\\trail", null, "textures\\bikes\\trail");

            objBody = new bxObjModel("models\\bikes\\body" + settings.Filename + "_5_high",
                                     "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColor.Color);
            objRearWheel = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null,
                                          "models\\bikes\\bike_hires", hsbColor.Color);
            objFrontWheel = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null,
                                           "models\\bikes\\bike_hires", hsbColor.Color);

            objBodyR = new bxObjModel("models\\bikes\\body" + settings.Filename + "_5_high",
                                      "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColorR.Color);
            objRearWheelR = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null,
                                           "models\\bikes\\bike_hires", hsbColorR.Color);
            objFrontWheelR = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null,
                                            "models\\bikes\\bike_hires", hsbColorR.Color);

            Position = Vector3.Zero;
            Rotation = 0;
            // With iTrailIndex still 0, Steer(0) only recomputes the direction vectors and adds
            // nothing to the trail.
            Steer(0f);

            iTrailLines = 0;
            iTrailTriangles = 0;
            iTrailIndex = 0;

            sfxDrive = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeDriving_Loop");
            sfxiDrive = sfxDrive.CreateInstance();
            sfxiDrive.Volume = 0.1f;
            sfxiDrive.IsLooped = true;

            sfxTurn = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeTurning");

            sfxCrashWall = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeCrashWall");
            sfxiCrashWall = sfxCrashWall.CreateInstance();
            sfxiCrashWall.Volume = 0.4f;

            sfxCrashTrail = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeCrashTrail");
            sfxiCrashTrail = sfxCrashTrail.CreateInstance();
            sfxiCrashTrail.Volume = 0.4f;

            peExplosion = bxGame.particleManager.Add("bike_crash1");
            peTrail = bxGame.particleManager.Add("bike_sparks1");

            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).InitialColour = hsbColor.Vector3/255f;
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).FinalColour = hsbColor.Vector3 / 255f;

            // Places the camera just behind the bike and 35 units above it, looking 80 units
            // ahead; with cameraLerp at 1 the camera sits exactly on these targets.
            cameraTargetPosition = Position - Forward + Vector3.Up * 35f;
            cameraTargetPoint = Position + Forward * 80f;
            cameraPosition = cameraTargetPosition;
            cameraPoint = cameraTargetPoint;

            state = positronBike.State.Stopped;
        }

        #endregion

        #region Public Methods

        public void SwitchCamera(positronCameras inCamera)
        {
            // Max marks the end of the camera list rather than a real camera, so it is rejected.
            if(inCamera == positronCameras.Max)
                return;

            selectedCamera = inCamera;
        }

        public void NextCamera()
        {
            // Cycles through the cameras, wrapping to Default when the increment reaches Max.
            selectedCamera++;
            if (selectedCamera == positronCameras.Max) selectedCamera = positronCameras.Default;
        }

        public void SetHue(float hue)
        {
            // C# % keeps the sign, so 370 becomes 10 but -30 stays -30.
            hue = hue % 360f;

            hsbColor = new bxHSB(hue, 1, 1f);
            hsbTrail = new bxHSB(hue, 1, 1f);
            
            // This darker tint for the flipped copies differs from the 0.5/0.5 tint the
            // constructor uses.
            hsbColorR = new bxHSB(hue, 0.75f, 0.2f);

            objBody.tint = hsbColor.Color;
            objRearWheel.tint = hsbColor.Color;
            objFrontWheel.tint = hsbColor.Color;

            objBodyR.tint = hsbColorR.Color;
            objRearWheelR.tint = hsbColorR.Color;
            objFrontWheelR.tint = hsbColorR.Color;

            SetEffectColours(hsbColor.Vector3 / 255f);
        }

        /// <summary>
        /// Gives the sparks equal start and end colours and the explosion emitters zero-width
        /// colour ranges, so every released particle gets exactly inColour.
        /// </summary>
        public void SetEffectColours(Vector3 inColour)
        {
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).InitialColour = inColour;
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).FinalColour = inColour;

            ColourRange col = new ColourRange();

            col.Red = new Range(inColour.X, inColour.X);
            col.Green = new Range(inColour.Y, inColour.Y);
            col.Blue = new Range(inColour.Z, inColour.Z);

            peExplosion.Emitters[0].ReleaseColour = col;
            peExplosion.Emitters[1].ReleaseColour = col;
        }

        public void SetHSB(float h, float s, float b)
        {
            h = h % 360f;

            hsbColor = new bxHSB(h, s, b);
            // Unlike SetHue, this leaves the particle colours as they were; the flipped copies get
            // 75% of the saturation and 20% of the brightness.
            hsbTrail = hsbColor;
            hsbColorR = new bxHSB(h, s*0.75f, b*0.2f);

            objBody.tint = hsbColor.Color;
            objRearWheel.tint = hsbColor.Color;
            objFrontWheel.tint = hsbColor.Color;

            objBodyR.tint = hsbColorR.Color;
            objRearWheelR.tint = hsbColorR.Color;
            objFrontWheelR.tint = hsbColorR.Color;
        }

        /// <summary>
        /// Only the trail counters are cleared; old vertex data stays in place and is overwritten
        /// from index 0 by the next UpdateTrail. Position, rotation, driving and collisionScale are
        /// kept, so the caller must place the bike.
        /// </summary>
        public void Reset(int colour)
        {
            SetHue(positronBike.Colors[colour]);

            iTrailLines = 0;
            iTrailTriangles = 0;
            iTrailIndex = 0;

            cameraTargetPosition = Position - Forward + Vector3.Up * 35f;
            cameraTargetPoint = Position + Forward * 80f;
            cameraPosition = cameraTargetPosition;
            cameraPoint = cameraTargetPoint;

            cameraLerp = 1f;
            cameraLerpMult = 1f;

            collided = false;
            bTrailEnabled = true;

            // Set to 0 rather than null; see the note on the turning field.
            turning = 0f;
        }

        /// <summary>
        /// Crash into a trail: plays the trail-crash sound and starts a slow camera ease from the
        /// camera's current pose toward the crashed view. Collided2 does the same with the wall
        /// sound, and Collided3 does it silently. None of them clear driving.
        /// </summary>
        public void Collided()
        {
            collided = true;
            collisionScale = 1f;

            sfxiDrive.Stop();
            sfxiCrashTrail.Play();

            // UpdateCamera recomputes cameraLerp from cameraLerpMult, and the tiny cameraLerpMult
            // makes the sine ease start almost exactly at the old camera pose.
            cameraLerp = .025f;
            cameraLerpMult = 0.00025f;

            currentCamera = positronCameras.Crashed;
            cameraLerpPosition = cameraPosition;
            cameraLerpTarget = cameraPoint;
        }

        public void Collided2()
        {
            collided = true;
            collisionScale = 1f;

            sfxiDrive.Stop();
            sfxiCrashWall.Play();

            cameraLerp = .025f;
            cameraLerpMult = 0.00025f;

            currentCamera = positronCameras.Crashed;
            cameraLerpPosition = cameraPosition;
            cameraLerpTarget = cameraPoint;
        }

        public void Collided3()
        {
            collided = true;
            collisionScale = 1f;

            sfxiDrive.Stop();

            cameraLerp = .025f;
            cameraLerpMult = 0.00025f;

            currentCamera = positronCameras.Crashed;
            cameraLerpPosition = cameraPosition;
            cameraLerpTarget = cameraPoint;
        }

        /// <summary>
        /// Passes p1-p2 with each consecutive pair of trail points to Positron.Intersects, skipping
        /// the last ignore segments. Example: with iTrailLines 3 and ignore 1 it checks points 0-1
        /// and 1-2; with ignore 0 it also checks 2-3, where point 3 is the live tail. Returns false
        /// when iTrailLines is not above ignore.
        /// </summary>
        public bool CheckCollision(Vector2 p1, Vector2 p2, int ignore)
        {
            bool result = false;

            if (iTrailLines > ignore)
            {
                for (int i = 0; i < (iTrailLines - ignore); i++)
                {
                    result = Positron.Intersects(ref p1, ref p2,
                        ref v2TrailLines[i], ref v2TrailLines[i + 1]);

                    if (result) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The body is yawed and then moved to Position. Each wheel spins about X, shifts ±9.775
        /// along the local Z axis and 3.76 up, then is yawed and moved; +Z is the front, matching
        /// Forward at rotation 0. The copies add a half-turn about Z after the offset, which puts
        /// the wheel heights below the origin.
        /// </summary>
        private void UpdateMatrices()
        {
            objBody.WorldMatrix = Matrix.Identity * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objFrontWheel.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, 9.775189f)) *
                Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objRearWheel.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, -9.775189f)) *
                Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);

            objBodyR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objFrontWheelR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, 9.775189f)) *
                Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objRearWheelR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, -9.775189f)) *
                Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
        }

        public override void RenderGeometry(ref bxFPSCamera inCamera)
        {
            if (!visible)
                return;

            if (!collided)
            {
                // In first person the camera sits inside the body, so only the wheels are drawn.
                if (currentCamera != positronCameras.FirstPerson)
                    objBody.RenderGeometry(ref inCamera);
                objFrontWheel.RenderGeometry(ref inCamera);
                objRearWheel.RenderGeometry(ref inCamera);

                if (currentCamera != positronCameras.FirstPerson)
                    objBodyR.RenderGeometry(ref inCamera);
                objFrontWheelR.RenderGeometry(ref inCamera);
                objRearWheelR.RenderGeometry(ref inCamera);
            }

            // The trail is drawn even after a crash so its collapse stays visible.
            RenderTrail(ref inCamera);
        }

        public override void Update()
        {
            if (collided)
            {
                // The scale can drop below 0; RenderTrail treats any value at or below 0 as a
                // vanished trail.
                collisionScale -= (collisionScaleRate*bxGame.deltaTime);
                currentCamera = positronCameras.Crashed;
            }
            else
            {
                currentCamera = selectedCamera;
            }

            // Drive returns at once unless driving is set, so a stopped bike still gets its camera
            // updated.
            Drive();
            UpdateCamera();
        }

        public void UpdateCamera()
        {
            // Progress grows by the current camera's lerpMultAdd per unit of deltaTime and is
            // clamped at 1. The sine turns it into an ease-out: progress 0.5 gives a blend of
            // about 0.707, and progress 1 puts the camera exactly on its target.
            cameraLerpMult += (positronCamera.cameras[(int)currentCamera].lerpMultAdd * bxGame.deltaTime);
            if (cameraLerpMult > 1f) cameraLerpMult = 1f;

            cameraLerp = (float)Math.Sin(cameraLerpMult * MathHelper.PiOver2);

            // Targets are offsets in the bike's frame: distance along Forward, height up, and
            // offset along Left.
            cameraTargetPosition = Position + Forward * positronCamera.cameras[(int)currentCamera].distance +
                                   Vector3.Up * positronCamera.cameras[(int)currentCamera].height +
                                   Left * positronCamera.cameras[(int)currentCamera].offset;
            cameraTargetPoint = Position + Forward * positronCamera.cameras[(int)currentCamera].targetDistance +
                                Vector3.Up * positronCamera.cameras[(int)currentCamera].targetHeight +
                                Left * positronCamera.cameras[(int)currentCamera].targetOffset;

            cameraPosition = Vector3.Lerp(cameraLerpPosition, cameraTargetPosition, cameraLerp);
            cameraPoint = Vector3.Lerp(cameraLerpTarget, cameraTargetPoint, cameraLerp);
        }

        public void RenderTrail(ref bxFPSCamera inCamera)
        {
            // These states are set before the early return, so they apply even when no trail is
            // drawn; CullNone lets both faces of the strip show.
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            bxGame.device.DepthStencilState = DepthStencilState.Default;
            bxGame.device.BlendState = BlendState.Opaque;

            if (!bTrailEnabled || iTrailTriangles <= 0)
                return;

            Vector3 colour = hsbTrail.Vector3/255f;
            Vector3 intensity = colour;
            Matrix world = Matrix.Identity;

            if (collided)
            {
                if (collisionScale <= 0f)
                    return;

                // Example at collisionScale 0.5: colour gains 2 per channel for the forward
                // renderer, the particle colour gains 0.25, and the trail is drawn at half height.
                colour += new Vector3((1f - collisionScale) * 4f);
                intensity += new Vector3((1f - collisionScale) * .5f);
                SetEffectColours(intensity);

                // The trail vertices are symmetric about y = 0, so scaling Y shrinks the wall
                // toward the ground line.
                world *= Matrix.CreateScale(new Vector3(1f, collisionScale, 1f));

                // The explosion spawns at a random point up to 13.5 units ahead of or behind the
                // bike, and up to fTrailMax * collisionScale high.
                Vector3 pos = Position + (Forward * (bxGame.random.NextFloat() * 27f - 13.5f)) +
                              Vector3.Up * bxGame.random.NextFloat() * fTrailMax * collisionScale;
                peExplosion.Trigger(ref pos);

                pos = new Vector3(Position.X,
                                  bxGame.random.NextFloat() * fTrailMax * collisionScale,
                                  Position.Z);
                peTrail.Trigger(ref pos);
            }

            switch (bxGame.renderManager.type)
            {
                case bxRendererType.deferred:
                    {
                        // The deferred path tints with the unbrightened hsbTrail colour; only the
                        // forward path uses the crash-brightened colour.
                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(world);

                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(
                            world*inCamera.viewMatrix);

                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(
                            world*inCamera.viewMatrix*inCamera.projectionMatrix);

                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f3_Tint"].SetValue(hsbTrail.Vector3/255f);

                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(txTrail.diffuse);
                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(txTrail.normal);
                        bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(txTrail.material);
                        bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
                        break;
                    }
                case bxRendererType.forward:
                    {
                        bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(world*inCamera.viewMatrix*inCamera.projectionMatrix);

                        bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(colour);
                        bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txTrail.diffuse);
                        bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txTrail.material);
                        bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();
                        break;
                    }
            }

            // A strip of N vertices holds N - 2 triangles, so iTrailTriangles + 2 triangles use
            // vertices 0 to iTrailIndex + 3, ending with the four UpdateTrail wrote last. Example:
            // after the first UpdateTrail, iTrailTriangles is 2 and four triangles span vertices 0
            // to 5.
            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpntTrail, 0, iTrailTriangles + 2);
        }

        /// <summary>
        /// Rewrites the live end of the trail. One vertex pair sits at the tail point 13.59 units
        /// behind Position, spanning -Top to Top. Another pair sits 8 units ahead at ±4, so the
        /// wall tapers toward the bike. Texture u runs from 0 at the tail to 0.95 at the front.
        /// </summary>
        public void UpdateTrail()
        {
            if (bTrailEnabled)
            {
                float x0 = Position.X - Forward.X*13.59f;
                float z0 = Position.Z - Forward.Z*13.59f;
                float x1 = Position.X + Forward.X*8f;
                float z1 = Position.Z + Forward.Z*8f;
                float x2 = Position.X - Forward.X*13.59f;
                float z2 = Position.Z - Forward.Z*13.59f;

                float h = 4f;

                // First call after a reset: pins the start of the wall and the first line point at
                // the current tail, and sets the counters so the live vertices begin at index 2.
                if (iTrailIndex == 0)
                {
                    vpntTrail[0] = new VertexPositionTexture(new Vector3(x0, -settings.Top, z0), new Vector2(0, 1));
                    vpntTrail[1] = new VertexPositionTexture(new Vector3(x0, settings.Top, z0), new Vector2(0, 0));

                    iTrailTriangles = 2;
                    iTrailIndex += 2;

                    v2TrailLines[0] = new Vector2(x0, z0);
                    iTrailLines++;

                    v2Last = new Vector2(x0,z0);
                }

                vpntTrail[iTrailIndex] = new VertexPositionTexture(new Vector3(x2, -settings.Top, z2), new Vector2(0, 1));
                vpntTrail[iTrailIndex + 1] = new VertexPositionTexture(new Vector3(x2, settings.Top, z2), new Vector2(0, 0));

                vpntTrail[iTrailIndex + 2] = new VertexPositionTexture(new Vector3(x1, -h, z1), new Vector2(.95f, 1));
                vpntTrail[iTrailIndex + 3] = new VertexPositionTexture(new Vector3(x1, h, z1), new Vector2(.95f, 0));

                // Recorded for Steer, which moves the newest committed pair to this position.
                v2Last.X = Position.X;
                v2Last.Y = Position.Z;

                // Moves the open line point to the tail each frame; the point freezes once Steer
                // increments iTrailLines.
                v2TrailLines[iTrailLines] = new Vector2(x0, z0); 
            }
        }

        /// <summary>
        /// Stops movement and the engine loop; Drive then returns before moving the bike or
        /// restarting the sound.
        /// </summary>
        public void Stop()
        {
            sfxiDrive.Stop();
            driving = false;
        }

        public void Drive()
        {
            if (!driving)
                return;

            // The engine loop restarts whenever it is not playing, for example after a crash
            // stopped it, unless silent is set.
            if (sfxiDrive.State != SoundState.Playing && !silent)
                sfxiDrive.Play();

            Vector3 fu;
            // One frame's turn step. Example with turning at -0.3 and a step of 0.1: two frames
            // each steer by -0.1, leaving -0.1. On the third frame, -0.1 + 0.1 reaches 0, so the
            // bike steers by the remaining -0.1 and turning becomes null. The total is exactly
            // -0.3 with no overshoot.
            float turn = settings.Turning * bxGame.deltaTime;

            if (turning != null)
            {
                if (turning < 0 && (turning + turn) >= 0)
                {
                    Steer((float)turning);
                    turning = null;
                }
                else if (turning < 0)
                {
                    turning += turn;
                    Steer(-turn);
                }
                else if (turning > 0 && (turning - turn) <= 0)
                {
                    Steer((float)turning);
                    turning = null;
                }
                else if (turning > 0)
                {
                    turning -= turn;
                    Steer(turn);
                }

                // Front sparks fire only while turning is non-null.
                fu = Position + (Forward * 9.13f);
                peTrail.Trigger(ref fu);
            }

            wheelRotation += 0.012f * bxGame.deltaTime;
            // Setting Position runs UpdateMatrices, which also picks up this frame's steering and
            // wheel spin.
            Position += Forward * settings.Speed * bxGame.deltaTime;

            // Runs after the move so the live end of the trail follows the new position.
            UpdateTrail();

            fu = Position + (Forward * -9.13f);
            peTrail.Trigger(ref fu);
        }

        /// <summary>
        /// Changes the heading without rebuilding matrices; Drive's Position update does that. When
        /// the trail is on and started, each call commits a corner: except on the first corner, the
        /// pair at iTrailIndex is moved to v2Last. The counters then advance so UpdateTrail writes
        /// a new live set after it. Drive calls this every frame of a turn, so a turn commits one
        /// corner per frame.
        /// </summary>
        public void Steer(float inAngle)
        {
            fRotation += inAngle;

            Forward.X = (float)Math.Sin(fRotation);
            Forward.Z = (float)Math.Cos(fRotation);

            Left.X = (float)Math.Sin(fRotation + MathHelper.PiOver2);
            Left.Z = (float)Math.Cos(fRotation + MathHelper.PiOver2);

            if (bTrailEnabled)
            {
                if (iTrailIndex > 0)
                {
                    if (iTrailIndex > 2)
                    {
                        vpntTrail[iTrailIndex].Position.X = v2Last.X;
                        vpntTrail[iTrailIndex].Position.Z = v2Last.Y;

                        vpntTrail[iTrailIndex + 1].Position.X = v2Last.X;
                        vpntTrail[iTrailIndex + 1].Position.Z = v2Last.Y;
                    }

                    iTrailTriangles += 2;
                    iTrailIndex += 2;

                    iTrailLines++;
                }
            }
        }

        /// <summary>
        /// Queues a turn by adding inRadians to any pending turn, so repeated calls stack. It also
        /// restarts the camera ease from the current camera pose so the view swings smoothly.
        /// </summary>
        public void Turn(float inRadians)
        {
            sfxTurn.Play(0.15f, 0, 0);

            if (turning == null)
                turning = inRadians;
            else
                turning += inRadians;

            cameraLerpTarget = cameraPoint;
            cameraLerpPosition = cameraPosition;
            // UpdateCamera overwrites cameraLerp; cameraLerpMult sets where the ease restarts.
            cameraLerp = .1f;
            cameraLerpMult = .00125f;
        }

        #endregion
    }
}
