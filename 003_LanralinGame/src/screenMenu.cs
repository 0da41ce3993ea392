/*
 * Runs the main menu as a state machine over the menuState values: a title prompt, a mode choice,
 * two notice pages that return on their own, a difficulty choice, a twelve-level grid per
 * difficulty, and a three-bike picker that hands off to the screenDriving at index 15. Input reads
 * screen regions through IsPressed, plus keys and gamepad buttons, and moves between states
 * through SwitchState. Update then eases the camera for the current state: it sways around a fixed
 * point while menu pages show, and swings round the chosen bike during bike select. Each Draw
 * first redraws the current page into the rtMenu render target. It then renders the scene, lays
 * that texture on a world-space quad with a dim mirrored copy, and finishes with the ground and
 * post-processing. Initialize must run before the other methods, because it creates the scene,
 * bikes, sounds, camera and render target they all use.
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
#endregion

namespace Lanralin.Game
{
    /// <summary>
    /// Main menu screen: mode, difficulty, level and bike selection
    /// </summary>
    public class screenMenu : bxScreen
    {
        #region Declarations
        
        // Rendering
        int sceneID;
        /// <summary>
        /// Camera used by RenderScene and for the menu quad's view and projection. Update re-aims
        /// it with LookAt in every state it handles, and Input reads its Position as the starting
        /// point of the swing to a bike.
        /// </summary>
        bxFPSCamera camera;
        /// <summary>
        /// Level number from 1 to 12, picked on a level grid and passed to LoadLevel. Confirming
        /// with a key or button instead of a region press keeps whatever value was last set, which
        /// starts at 1.
        /// </summary>
        int selectedLevel = 1;

        // Game
        bxBike bike1;
        /// <summary>
        /// Menu backdrop level. Its gridSize places the three selectable bikes, Update advances it
        /// on each call, and Draw renders its ground after the menu quad.
        /// </summary>
        bxLevel level1;
        /// <summary>
        /// Cube map handed by reference to the render manager in Initialize.
        /// </summary>
        TextureCube txCubeMap;

        // Data for Camera movement
        Vector3 cameraPosition;
        /// <summary>
        /// Together with cameraPosition, the base pose of the menu camera. In menu states it is the
        /// sway centre and the look-at point. In bike-select states Update overwrites both with the
        /// blended pose, so every exit from bike select writes the defaults (524, 6, 248) and (528,
        /// 4, 221) back.
        /// </summary>
        Vector3 cameraPoint;

        /// <summary>
        /// Sway amplitudes: Update adds X times sin(angle) and Y times cos(angle) to
        /// cameraPosition, so the menu camera drifts 2 units sideways and 0.5 units up and down.
        /// The Z component is not read.
        /// </summary>
        Vector3 cameraMovementVector;
        /// <summary>
        /// Phase shared by the menu sway and the bike-select orbit. Update raises it by
        /// cameraMovementSpeed times deltaTime on every call in every state, and after Initialize
        /// nothing sets it back.
        /// </summary>
        float cameraMovementAngle;
        /// <summary>
        /// At 0.0004 per unit of deltaTime, one full sway cycle of 2π needs deltaTime to total
        /// about 15708.
        /// </summary>
        float cameraMovementSpeed;

        /// <summary>
        /// Position the camera swings from when bike select begins or the bike changes. Input
        /// copies the current position into this field just before it restarts cameraLerpMult.
        /// </summary>
        Vector3 cameraLerpPosition;
        /// <summary>
        /// Look-at point at the start of the same swing, captured together with cameraLerpPosition.
        /// </summary>
        Vector3 cameraLerpTarget;
        /// <summary>
        /// Orbit position around the selected bike that the swing heads for. It is recomputed on
        /// every bike-select Update at 25 units out along cameraMovementAngle and a fixed height of
        /// 15.
        /// </summary>
        Vector3 cameraTargetPosition;
        /// <summary>
        /// Look-at point the swing heads for, which is the selected bike's position.
        /// </summary>
        Vector3 cameraTargetPoint;

        /// <summary>
        /// Blend weight between the captured pose and the target pose. Update derives it as
        /// sin(cameraLerpMult times π/2), so any value Input writes here is replaced on the next
        /// bike-select Update.
        /// </summary>
        float cameraLerp = 1f;
        /// <summary>
        /// Progress of the swing from 0 to 1, clamped at 1 in Update. Input sets it to a small
        /// value to restart the swing.
        /// </summary>
        float cameraLerpMult = 1f;
        /// <summary>
        /// Growth of cameraLerpMult per unit of deltaTime. Starting from 0.00075 on entering bike
        /// select, it reaches 1 once deltaTime totals about 1332; the 0.002 used when switching
        /// bikes needs only about 499.
        /// </summary>
        float cameraLerpMultAdd = 0.001f;

        // Logo stuff
        Texture2D txLogo, txMenu, txMenuBorder;

        // UI textures
        VertexPositionTexture[] menuVerts;
        /// <summary>
        /// Effect that maps rtMenu onto menuVerts. Emissive and ambient are black, and Draw sets
        /// DiffuseColor before each of its two passes to scale the brightness of that copy.
        /// </summary>
        BasicEffect fxMenu;

        // Fonts
        private SpriteFont sfMicrogamma28;
        /// <summary>
        /// Every menu string is drawn with the 44-size font; the 28-size font is loaded in
        /// Initialize as well.
        /// </summary>
        private SpriteFont sfMicrogamma44;

        // Menu Variables
        float uiFade = 0f;
        /// <summary>
        /// Update grows uiFade by this rate times deltaTime. The Start page feeds uiFade through
        /// sin to pulse its prompt, so at 0.005 one pulse cycle needs deltaTime to total about
        /// 1257.
        /// </summary>
        float uiFadeSpeed = 0.005f;
        /// <summary>
        /// Field with the same name as its enum type. Under C# rules, menuState.Start and the like
        /// still name the enum members, so each comparison in this class is against an enum
        /// constant cast to int.
        /// </summary>
        menuState menuState = 0;
        /// <summary>
        /// Set by the MenuSelection setter and by SwitchState, and cleared in Draw after
        /// PreDrawMenu has run.
        /// </summary>
        bool bPreDrawMenu = true;
        /// <summary>
        /// Highlighted column, 0 to 2, on the mode and difficulty pages; the arrow handlers keep it
        /// in that range. Writes through the MenuSelection property also set bPreDrawMenu, while
        /// direct writes to this field do not.
        /// </summary>
        int menuSelection = 0;

        /// <summary>
        /// Folder name inserted into each voice-line path, so a different value here before
        /// Initialize loads a different set of menu voice files.
        /// </summary>
        string voice = "Male";

        // Sound Effects
        private SoundEffect sfxMenuSelect, sfxMenuMove, sfxMenuCancel, sfxMenuArena, sfxMenuExtreme, sfxMenuMaze, sfxMenuPositron, sfxMenuQuick, sfxMenuRace, sfxMenuSelectLevel, sfxMenuTough;

        // Menu Selection Variable
        int MenuSelection { set { menuSelection = value; bPreDrawMenu = true; } }

        // Bike Selection
        int selectedBike = 0;
        /// <summary>
        /// Index into positronBike.Colors, cycled from 0 to 6 and written to the driving screen at
        /// launch.
        /// </summary>
        int selectedBikeColor = 0;
        /// <summary>
        /// Hue looked up from positronBike.Colors for the highlighted bike. It stays 0 until the
        /// colour is cycled for the first time.
        /// </summary>
        float selectedBikeHue = 0.0f;
        /// <summary>
        /// Saturation and brightness given to the highlighted bike through SetHSB; every other bike
        /// gets saturation 0 and brightness 0.5.
        /// </summary>
        float selectedBikeS = 1f;
        float selectedBikeB = 1f;
        /// <summary>
        /// The three selectable bikes, placed 120 degrees apart around a centre point in
        /// Initialize. selectedBike indexes this array and wraps between 0 and 2.
        /// </summary>
        bxBike[] bikes;
        /// <summary>
        /// Gates bike1.Drive in Update; Initialize leaves it true.
        /// </summary>
        bool bDriving;

        /// <summary>
        /// Distance Update moves the menu camera along the line from cameraPoint through its
        /// swaying position. Positive values move it away from the point and negative values move
        /// it toward it.
        /// </summary>
        float distance = 50f;
        /// <summary>
        /// Distance at the moment the current state began, captured in each state's firstFrame
        /// block as the start of the ease.
        /// </summary>
        float originalDistance = 50f;
        /// <summary>
        /// Distance the current state eases toward. Each state's firstFrame block sets it, from 4
        /// on Start down to −2 on the notice and level-grid pages.
        /// </summary>
        float targetDistance = 10f;
        /// <summary>
        /// Length of the distance ease, measured against fTimer. Only the ModeSelect block changes
        /// it, to 1000, so once that page has shown, every later ease takes 1000 instead of 5000,
        /// including a return to Start.
        /// </summary>
        float lerpTime = 5000f;

        /// <summary>
        /// Off-screen texture of 1024 × 256 that the current menu page is drawn into; fxMenu
        /// samples it onto the world-space quad.
        /// </summary>
        RenderTarget2D rtMenu;

        #endregion
        
        #region Initialization
        /// <summary>
        /// Sets up the menu scene, loads its content and places the camera.
        /// </summary>
        public override void Initialize()
        {
            // Clears isActive and sets the three stop flags, so the screen is inactive when
            // Initialize returns.
            isActive = false;
            stopDraw = true;
            stopUpdate = true;
            stopInput = true;

            // Setting up Rendering
            sceneID = bxGame.sceneManager.Add();

            // Driving lev1
            bDriving = false;

            // Textures
            txLogo = bxGame.content.Load<Texture2D>("textures\\gamelogo\\positron");
            // All textures are loaded up front. PreDrawMenu crops icon cells out of txMenu and
            // draws txMenuBorder as the frame around each level number.
            txMenu = bxGame.content.Load<Texture2D>("textures\\ui\\menu");
            txMenuBorder = bxGame.content.Load<Texture2D>("textures\\ui\\menu_border");
            // SetCubemap receives this texture by reference further down, so this load has to stay
            // ahead of that call.
            txCubeMap = bxGame.content.Load<TextureCube>("textures\\cubemaps\\positron");

            // Quad for the menu page, drawn as a triangle strip in the order top-left, top-right,
            // bottom-left, bottom-right. It spans x 514 to 542 and y 2 to 10 at z 232, a 28 × 8
            // panel between the default camera at z 248 and the look-at point at z 221. Texture v
            // is 0 at y 10, so the top of rtMenu lands on the panel's top edge.
            menuVerts = new VertexPositionTexture[4];
            menuVerts[0] = new VertexPositionTexture(new Vector3(514, 10, 232), new Vector2(0, 0));
            menuVerts[1] = new VertexPositionTexture(new Vector3(542, 10, 232), new Vector2(1, 0));
            menuVerts[2] = new VertexPositionTexture(new Vector3(514, 2, 232), new Vector2(0, 1));
            menuVerts[3] = new VertexPositionTexture(new Vector3(542, 2, 232), new Vector2(1, 1));

            // Mipmapped colour target with no depth buffer, because PreDrawMenu draws only 2D
            // sprites into it. Its 1024 width makes x 512 the centre that the page layouts use.
            rtMenu = new RenderTarget2D(bxGame.device, 1024, 256, true, SurfaceFormat.Color, DepthFormat.None);

            // The effect is created once and reused every frame. Its texture is the render target
            // itself, so the quad shows whatever PreDrawMenu drew last.
            fxMenu = new BasicEffect(bxGame.device);
            fxMenu.World = Matrix.Identity;
            fxMenu.TextureEnabled = true;
            fxMenu.Texture = rtMenu;
            // Emissive and ambient are black so they add nothing; only the DiffuseColor set in
            // Draw tints the texture.
            fxMenu.EmissiveColor = Color.Black.ToVector3();
            fxMenu.AmbientLightColor = Color.Black.ToVector3();

            // Rendering the Bike
            bxGame.renderManager.SetCubemap(ref txCubeMap);
            ((bxGame.renderManager.postProcessing[0]) as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[0];

            // Bike 1
            bike1 = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(0, 1)) as bxBike;
            // Background bike: silent, leaving a trail, steered by π/2, then driven in Update
            // while bDriving is true. It is not one of the three selectable bikes.
            bike1.Position = new Vector3(400, 0, 228);
            bike1.silent = true;
            bike1.bTrailEnabled = true;
            bike1.driving = true;
            bike1.Steer(MathHelper.PiOver2);

            // Setting up the level
            level1 = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxLevel("levels\\menu")) as bxLevel;

            // Adding Bikes
            Vector3 p = new Vector3(11 * level1.gridSize, 0, 6 * level1.gridSize);
            // Each selectable bike sits rad = 22 units from p at angle ang, offset by (sin ang, 0,
            // cos ang) times 22 and facing ang. π/3 gives about (19.05, 0, 11), π gives (0, 0,
            // −22), and 5π/3 gives about (−19.05, 0, 11).
            float ang = 0f;

            float rad = 22f;
            // Exactly three slots. Input's wrap-around of selectedBike and the SetHSB loop both
            // match this count.
            bikes = new bxBike[3];

            // Bike 1
            ang = MathHelper.Pi / 3f;
            // Each bike is created with a different first constructor argument, 1 to 3, and added
            // to the menu scene, so RenderScene draws it.
            bikes[0] = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(1, 1)) as bxBike;
            bikes[0].Position = p + new Vector3((float)Math.Sin(ang), 0, (float)Math.Cos(ang)) * rad;
            bikes[0].Rotation = ang;

            // Bike 2
            ang = MathHelper.Pi;
            bikes[1] = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(2, 1)) as bxBike;
            bikes[1].Position = p + new Vector3((float)Math.Sin(ang), 0, (float)Math.Cos(ang)) * rad;
            bikes[1].Rotation = ang;

            // Bike 3
            ang = MathHelper.Pi * 5f / 3f;
            bikes[2] = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(3, 1)) as bxBike;
            bikes[2].Position = p + new Vector3((float)Math.Sin(ang), 0, (float)Math.Cos(ang)) * rad;
            bikes[2].Rotation = ang;

            // The first bike is highlighted when bike select opens.
            selectedBike = 0;

            // Load fonts
            sfMicrogamma28 = bxGame.content.Load<SpriteFont>("fonts\\microgammad_28");
            sfMicrogamma44 = bxGame.content.Load<SpriteFont>("fonts\\microgammad_44");

            // Load audio

            sfxMenuSelect = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_NavigationSelection");
            // Navigation sounds; PlaySFX plays them at half volume.
            sfxMenuMove = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_NavigationMovement");
            sfxMenuCancel = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_NavigationCancel");

            // Voice lines come from a folder under audio\voices chosen by the voice field. All
            // eight are loaded here, although each plays only from particular states.
            sfxMenuArena = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Arena");
            sfxMenuExtreme = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Extreme");
            sfxMenuMaze = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Maze");
            sfxMenuPositron = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Positron");
            sfxMenuQuick = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Quick");
            sfxMenuRace = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Race");
            sfxMenuSelectLevel = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Select Level");
            sfxMenuTough = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\menu\\Tough");

            // Data for Camera movement
            cameraMovementAngle = 0;
            cameraMovementVector = new Vector3(2, 0.5f, 0);
            cameraMovementSpeed = 0.0004f;

            // Default menu pose. Update's Start block, and every launch or return from bike
            // select, write these same two vectors back.
            cameraPosition = new Vector3(524, 6, 248);
            cameraPoint = new Vector3(528, 4, 221);

            // The camera is built at the default position using the viewport's aspect ratio, then
            // aimed at cameraPoint; Update re-aims it on every later call.
            camera = new bxFPSCamera(this, viewport.AspectRatio, cameraPosition, 70.0f, 0, 0);
            camera.LookAt(cameraPosition, cameraPoint);

            // The background bike starts driving once setup is complete.
            bDriving = true;

            // Menu
            uiFade = 0f;
            // uiFade starts at 0, so the Start prompt's pulse begins at sin(0) = 0 and the prompt
            // is fully transparent.
            menuState = menuState.Start;
        }
        #endregion

        #region Content
        /// <summary>
        /// Empty: every asset this screen uses is loaded in Initialize.
        /// </summary>
        public override void LoadContent()
        {
        }

        /// <summary>
        /// Empty: nothing that Initialize loads is released here.
        /// </summary>
        public override void UnloadContent()
        {
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        public override void Update()
        {
            // The base update runs before any state logic reads the inherited state, fTimer and
            // firstFrame values.
            base.Update();

            // The backdrop level advances on every call, whatever the menu state.
            level1.Update();
            // uiFade grows without limit here; Input sets it back to 1 on most transitions.
            uiFade += uiFadeSpeed * bxGame.deltaTime;

            // Drive Bikes

            if (bDriving)
            {
                bike1.Drive();
            }

            // Check timing

            int t = state;

            // Per-state setup. Each firstFrame block captures the current distance as
            // originalDistance and sets a new targetDistance, so the camera eases from wherever it
            // was instead of jumping.
            if (t == (int)menuState.Start)
            {
                if (firstFrame)
                {
                    // Start eases the camera to distance 4 and restores the default pose and bloom
                    // preset 0, undoing any pose that bike select left behind.
                    targetDistance = 4;
                    ((bxGame.renderManager.postProcessing[0]) as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[0];

                    cameraPosition = new Vector3(524, 6, 248);
                    cameraPoint = new Vector3(528, 4, 221);
                    originalDistance = distance;

                    // Play Positron VO
                    PlaySFX(sfxMenuPositron);
                }
            }
            else if (t == (int)menuState.ModeSelect)
            {
                if (firstFrame)
                {
                    // ModeSelect shortens the ease to 1000 and targets distance 2.
                    lerpTime = 1000;
                    targetDistance = 2;
                    originalDistance = distance;
                }
            }
            else if (t == (int)menuState.SpeedSelect)
            {
                if (firstFrame)
                {
                    targetDistance = -2;
                    originalDistance = distance;
                }

                // The Arena notice returns by itself: once fTimer passes 3000, it highlights the
                // Arena column and goes back to ModeSelect.
                if (fTimer > 3000)
                {
                    MenuSelection = 0;
                    SwitchState((int)menuState.ModeSelect);
                }
            }
            else if (t == (int)menuState.RacingSelect)
            {
                if (firstFrame)
                {
                    targetDistance = -2;
                    originalDistance = distance;
                }



                // The Race notice stays until fTimer passes 3500, then returns with the Race
                // column, 2, highlighted.
                if (fTimer > 3500)
                {
                    MenuSelection = 2;
                    SwitchState((int)menuState.ModeSelect);
                }
            }
            else if (t == (int)menuState.SelectLevelArena)
            {
                if (firstFrame)
                {
                    // The difficulty page targets distance 0, which puts the camera on its swaying
                    // position.
                    targetDistance = 0;
                    originalDistance = distance;
                }
            }
            else if (t == (int)menuState.ExtremeSelect)
            {
                // Each level grid moves the camera to −2 and plays its difficulty's voice line
                // inside the firstFrame block.
                if (firstFrame)
                {
                    targetDistance = -2;
                    originalDistance = distance;

                    PlaySFX(sfxMenuExtreme);
                }
            }
            else if (t == (int)menuState.QuickSelect)
            {
                if (firstFrame)
                {
                    targetDistance = -2;
                    originalDistance = distance;

                    PlaySFX(sfxMenuQuick);
                }
            }
            else if (t == (int)menuState.ToughSelect)
            {
                if (firstFrame)
                {
                    targetDistance = -2;
                    originalDistance = distance;

                    PlaySFX(sfxMenuTough);
                }
            }

            // The phase advances on every call in all states, so the sway and the bike orbit carry
            // on from where they were.
            cameraMovementAngle += cameraMovementSpeed * bxGame.deltaTime;

            switch (state)
            {
                // Menu states: sway around cameraPosition, push along the view line by the eased
                // distance, then add the right-stick offset.
                case (int)menuState.Start:
                case (int)menuState.SpeedSelect:
                case (int)menuState.ModeSelect:
                case (int)menuState.RacingSelect:
                case (int)menuState.SelectLevelArena:
                case (int)menuState.ExtremeSelect:
                case (int)menuState.QuickSelect:
                case (int)menuState.ToughSelect:
                    Vector3 camPos = cameraPosition;
                    camPos.X += cameraMovementVector.X * (float)Math.Sin(cameraMovementAngle);
                    camPos.Y += cameraMovementVector.Y * (float)Math.Cos(cameraMovementAngle);

                    // Ease-out: distance = originalDistance + (targetDistance − originalDistance)
                    // × sin(fTimer / lerpTime × π/2). For example, from 50 to 4 over 5000, at
                    // fTimer 2500 sin(π/4) ≈ 0.707 gives 50 − 46 × 0.707 ≈ 17.5. Past lerpTime the
                    // else branch pins distance to the target.
                    if (fTimer < lerpTime)
                    {
                        float distLerp = (float)Math.Sin(fTimer / lerpTime * MathHelper.PiOver2);

                        distance = originalDistance + (targetDistance - originalDistance) * distLerp;
                    }
                    else
                    {
                        distance = targetDistance;
                    }

                    // Direction from the look-at point to the swaying position. The camera moves
                    // along it by distance, so 4 puts it 4 units further back and −2 brings it 2
                    // units closer.
                    Vector3 v = camPos - cameraPoint;
                    v.Normalize();

                    camPos += v * distance;

                    // The first pad's right thumbstick shifts the camera by up to 8 units in X and
                    // 2 in Y without moving the look-at point.
                    camPos.X += bxGame.inputManager.CurrentGamePadStates[0].ThumbSticks.Right.X * 8;
                    camPos.Y += bxGame.inputManager.CurrentGamePadStates[0].ThumbSticks.Right.Y * 2;

                    camera.LookAt(camPos, cameraPoint);
                    break;

                // Bike-select states: blend from the pose Input captured to an orbit around the
                // selected bike, using the eased weight cameraLerp.
                case (int)menuState.BikeSelect:
                case (int)menuState.BikeSelectExtreme:
                case (int)menuState.BikeSelectTough:
                    // cameraLerpMult grows with deltaTime and stops at 1. The sine turns the
                    // linear ramp into an ease-out: for example, 0.5 gives sin(π/4) ≈ 0.707 of the
                    // way.
                    cameraLerpMult += cameraLerpMultAdd * bxGame.deltaTime;
                    if (cameraLerpMult > 1) cameraLerpMult = 1;
                    cameraLerp = (float)Math.Sin(cameraLerpMult * MathHelper.PiOver2);

                    // The target circles the selected bike 25 units out in the X–Z plane at the
                    // shared phase and at height 15, looking at the bike.
                    cameraTargetPosition = bikes[selectedBike].Position;
                    cameraTargetPosition.X += (float)Math.Sin(cameraMovementAngle) * 25;
                    cameraTargetPosition.Z += (float)Math.Cos(cameraMovementAngle) * 25;
                    cameraTargetPosition.Y = 15;
                    cameraTargetPoint = bikes[selectedBike].Position;

                    // The blended pose is written back into cameraPosition and cameraPoint, so a
                    // later bike change starts its swing from wherever the camera is now.
                    cameraPosition = Vector3.Lerp(cameraLerpPosition, cameraTargetPosition, cameraLerp);
                    cameraPoint = Vector3.Lerp(cameraLerpTarget, cameraTargetPoint, cameraLerp);

                    camera.LookAt(cameraPosition, cameraPoint);
                    break;
            }
        }

        /// <summary>
        /// Each call plays a new instance at half volume, so quick repeats overlap instead of
        /// cutting each other off. The instance is not kept, so it cannot be stopped later; the
        /// framework recycles it when it ends.
        /// </summary>
        void PlaySFX(SoundEffect se)
        {
            se.Play(0.5f, 0, 0);
        }

        /// <summary>
        /// Reads input for the current state and moves between states. t is captured once, so only
        /// one state branch runs per call. Within a branch every check still runs, including checks
        /// after an earlier one has called SwitchState. Each branch tests IsPressed regions first,
        /// then key and button presses.
        /// </summary>
        public override void Input()
        {
            int t = state;

            if (t == (int)menuState.Start)
            {
                // A press anywhere, region (0, 0, 1, 1), leaves the title page. uiFade is set to 1
                // and column 0 is highlighted through the property.
                if (bxGame.inputManager.IsPressed(0, 0, 1, 1))
                {
                    PlaySFX(sfxMenuSelect);

                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;

                    MenuSelection = 0;
                }

                // On the title page, Back quits the game through bxGame.core.Exit.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    bxGame.core.Exit();
                }

                // The confirm keys and buttons do the same as the region press, but they write
                // menuSelection directly instead of going through MenuSelection.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    PlaySFX(sfxMenuSelect);

                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;
                    menuSelection = 0;
                }

            }
            else if (t == (int)menuState.ModeSelect)
            {
                // Three column regions for Arena, Maze and Race, starting at 0.1, 0.425 and 0.7
                // across the screen. Because of else-if, the first hit wins. Each region switches
                // state before playing the mode's voice line.
                if (bxGame.inputManager.IsPressed(0.1f, 0.2f, 0.275f, 0.5f))
                {
                    SwitchState((int)menuState.SpeedSelect);
                    PlaySFX(sfxMenuArena);
                }
                else if (bxGame.inputManager.IsPressed(0.425f, 0.2f, 0.225f, 0.5f))
                {
                    SwitchState((int)menuState.SelectLevelArena);
                    PlaySFX(sfxMenuMaze);
                }
                else if (bxGame.inputManager.IsPressed(0.7f, 0.2f, 0.2f, 0.5f))
                {
                    SwitchState((int)menuState.RacingSelect);
                    PlaySFX(sfxMenuRace);
                }

                // uiFade is set to 1 on every ModeSelect input call, which undoes Update's growth
                // while this page is up.
                uiFade = 1;
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    SwitchState((int)menuState.Start);
                    uiFade = 1;

                }

                if (bxGame.inputManager.IsNewKeyPress(Keys.Left, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.DPadLeft, null, out playerIndex))
                {
                    // Left and right move the highlight within 0 to 2, and play the move sound
                    // only when the highlight actually changes.
                    if (menuSelection > 0)
                    {
                        PlaySFX(sfxMenuMove);
                        menuSelection--;
                    }
                }

                if (bxGame.inputManager.IsNewKeyPress(Keys.Right, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickRight, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.DPadRight, null, out playerIndex))
                {
                    if (menuSelection < 2)
                    {
                        PlaySFX(sfxMenuMove);
                        menuSelection++;
                    }
                }

                // Confirm dispatches the highlighted column to the same three states as the region
                // presses. It then sets menuSelection to 1, so the difficulty page opens on its
                // middle column; the notice pages set their own value when they return.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                   bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    PlaySFX(sfxMenuSelect);

                    if (menuSelection == 0)
                    {
                        SwitchState((int)menuState.SpeedSelect);
                        PlaySFX(sfxMenuArena);
                    }
                    else if (menuSelection == 1)
                    {
                        SwitchState((int)menuState.SelectLevelArena);
                        PlaySFX(sfxMenuMaze);
                    }
                    else if (menuSelection == 2)
                    {
                        SwitchState((int)menuState.RacingSelect);
                        PlaySFX(sfxMenuRace);
                    }

                    uiFade = 1;
                    menuSelection = 1;

                }

                // Cancel returns to the title page, with uiFade set to 1 as on the other
                // transitions.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    SwitchState((int)menuState.Start);
                    uiFade = 1;
                }

            }
            else if (t == (int)menuState.SpeedSelect)
            {
                // On the Arena notice, cancel returns early with the Arena column highlighted, the
                // same result as the 3000 timeout in Update.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 0;
                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;
                }
            }
            else if (t == (int)menuState.RacingSelect)
            {
                // Cancel on the Race notice mirrors its timeout as well, highlighting column 2.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 2;
                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;
                }
            }
            else if (t == (int)menuState.SelectLevelArena)
            {
                // The difficulty regions reuse the three column regions of ModeSelect: Quick,
                // Tough and Extreme from left to right. As with the buttons, the voice for the
                // chosen difficulty plays on that state's first Update frame.
                if (bxGame.inputManager.IsPressed(0.1f, 0.2f, 0.275f, 0.5f))
                {
                    SwitchState((int)menuState.QuickSelect);
                    PlaySFX(sfxMenuSelect);
                }
                else if (bxGame.inputManager.IsPressed(0.425f, 0.2f, 0.225f, 0.5f))
                {
                    SwitchState((int)menuState.ToughSelect);
                    PlaySFX(sfxMenuSelect);
                }
                else if (bxGame.inputManager.IsPressed(0.7f, 0.2f, 0.2f, 0.5f))
                {
                    SwitchState((int)menuState.ExtremeSelect);

                    PlaySFX(sfxMenuSelect);
                }

                // Back plays the cancel sound and returns to ModeSelect with the Maze column, 1,
                // highlighted.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 1;
                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;
                }

                // The same 0-to-2 highlight movement as on ModeSelect, here over Quick, Tough and
                // Extreme.
                if (bxGame.inputManager.IsNewKeyPress(Keys.Left, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.DPadLeft, null, out playerIndex))
                {
                    if (menuSelection > 0)
                    {
                        PlaySFX(sfxMenuMove);
                        menuSelection--;
                    }
                }

                if (bxGame.inputManager.IsNewKeyPress(Keys.Right, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickRight, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.DPadRight, null, out playerIndex))
                {
                    if (menuSelection < 2)
                    {
                        PlaySFX(sfxMenuMove);
                        menuSelection++;
                    }
                }

                // Confirm sends the highlighted column to its level grid; the difficulty voice
                // line is left to that grid state's firstFrame block in Update.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                   bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    PlaySFX(sfxMenuSelect);

                    if (menuSelection == 0)
                    {
                        SwitchState((int)menuState.QuickSelect);
                    }
                    else if (menuSelection == 1)
                    {
                        SwitchState((int)menuState.ToughSelect);
                    }
                    else if (menuSelection == 2)
                    {
                        SwitchState((int)menuState.ExtremeSelect);
                    }

                    uiFade = 1;

                }


                // The wider set of cancel inputs also returns to ModeSelect on Maze, writing
                // menuSelection directly.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    menuSelection = 1;
                    SwitchState((int)menuState.ModeSelect);
                    uiFade = 1;
                }
            }
            else if (t == (int)menuState.QuickSelect)
            {
                // Twelve level regions in two rows of six. Read as start plus extent, each region
                // begins where the previous one ends: 0 + 0.218 = 0.218, 0.218 + 0.178 ≈ 0.395,
                // 0.395 + 0.155 = 0.55, 0.55 + 0.144 = 0.694, 0.694 + 0.125 ≈ 0.818. The top row's
                // 0.198 + 0.243 ≈ 0.44 is where the bottom row starts.
                if (bxGame.inputManager.IsPressed(0, 0.198f, 0.218f, 0.243f))
                {
                    // Every level pick runs the same setup. It captures the camera's current
                    // position and look-at point as the swing's start, restarts the ramp at
                    // 0.00075 with the slower rate of 0.00075, enters the bike-select state for
                    // this difficulty, and records the level number.
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 1;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.198f, 0.178f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 2;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.198f, 0.155f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 3;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.198f, 0.144f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 4;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.198f, 0.125f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 5;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.198f, 0.183f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 6;
                }
                else if (bxGame.inputManager.IsPressed(0, 0.44f, 0.218f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 7;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.44f, 0.178f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 8;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.44f, 0.155f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 9;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.44f, 0.144f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 10;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.44f, 0.125f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 11;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.44f, 0.183f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                    selectedLevel = 12;
                }

                // The confirm keys go straight to bike select without changing selectedLevel, so
                // the level last picked is launched, 1 at first.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelect);
                }

                // Cancel returns to the difficulty page with Quick, column 0, highlighted.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    menuSelection = 0;
                    SwitchState((int)menuState.SelectLevelArena);
                    uiFade = 1;
                }

            }
            else if (t == (int)menuState.ToughSelect)
            {
                // The same twelve regions and camera setup as the Quick grid, leading to
                // BikeSelectTough.
                if (bxGame.inputManager.IsPressed(0, 0.198f, 0.218f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 1;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.198f, 0.178f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 2;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.198f, 0.155f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 3;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.198f, 0.144f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 4;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.198f, 0.125f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 5;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.198f, 0.183f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 6;
                }
                else if (bxGame.inputManager.IsPressed(0, 0.44f, 0.218f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 7;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.44f, 0.178f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 8;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.44f, 0.155f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 9;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.44f, 0.144f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 10;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.44f, 0.125f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 11;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.44f, 0.183f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                    selectedLevel = 12;
                }

                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 2;
                    SwitchState((int)menuState.SelectLevelArena);
                    uiFade = 1;
                }

                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectTough);
                }

                // Cancel returns to the difficulty page and sets uiFade to 1.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    menuSelection = 1;
                    SwitchState((int)menuState.SelectLevelArena);
                    uiFade = 1;
                }
            }
            else if (t == (int)menuState.ExtremeSelect)
            {
                // The same twelve regions and camera setup again, leading to BikeSelectExtreme.
                if (bxGame.inputManager.IsPressed(0, 0.198f, 0.218f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 1;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.198f, 0.178f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 2;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.198f, 0.155f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 3;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.198f, 0.144f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 4;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.198f, 0.125f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 5;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.198f, 0.183f, 0.243f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 6;
                }
                else if (bxGame.inputManager.IsPressed(0, 0.44f, 0.218f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 7;
                }
                else if (bxGame.inputManager.IsPressed(0.218f, 0.44f, 0.178f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 8;
                }
                else if (bxGame.inputManager.IsPressed(0.395f, 0.44f, 0.155f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 9;
                }
                else if (bxGame.inputManager.IsPressed(0.55f, 0.44f, 0.144f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 10;
                }
                else if (bxGame.inputManager.IsPressed(0.694f, 0.44f, 0.125f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 11;
                }
                else if (bxGame.inputManager.IsPressed(0.818f, 0.44f, 0.183f, 0.214f))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                    selectedLevel = 12;
                }

                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 2;
                    SwitchState((int)menuState.SelectLevelArena);
                    uiFade = 1;
                }

                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                    bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                    bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    cameraLerpTarget = cameraPoint;
                    cameraLerpPosition = camera.Position;
                    cameraLerp = 0.01f;
                    cameraLerpMult = 0.00075f;
                    cameraLerpMultAdd = 0.00075f;

                    SwitchState((int)menuState.BikeSelectExtreme);
                }

                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    menuSelection = 2;
                    SwitchState((int)menuState.SelectLevelArena);
                    uiFade = 1;
                }
            }

            // Bike Selection
            else if (t == (int)menuState.BikeSelect || t == (int)menuState.BikeSelectExtreme || t == (int)menuState.BikeSelectTough)
            {
                // The left 30% of the screen steps to the previous bike and the right 30% to the
                // next, wrapping between 0 and 2. In the middle column, the top half cycles the
                // colour and the bottom half launches the race.
                if (bxGame.inputManager.IsPressed(0, 0, 0.3f, 1))
                {
                    selectedBike--;

                    if (selectedBike < 0)
                        selectedBike = 2;

                    // Switching bikes restarts the swing from the current blended pose at the
                    // faster rate of 0.002, so Update heads for the new bike's orbit.
                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }
                else if (bxGame.inputManager.IsPressed(0.7f, 0, 0.3f, 1))
                {
                    selectedBike++;

                    if (selectedBike > 2)
                        selectedBike = 0;

                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }
                else if (bxGame.inputManager.IsPressed(0.3f, 0, 0.4f, 0.5f))
                {
                    // The colour index wraps from 6 back to 0 and its hue is looked up at once;
                    // the loop at the end of this branch applies it.
                    selectedBikeColor++;

                    if (selectedBikeColor == 7)
                        selectedBikeColor = 0;

                    selectedBikeHue = Lanralin.Game.positronBike.Colors[selectedBikeColor];
                }
                else if (bxGame.inputManager.IsPressed(0.3f, 0.5f, 0.4f, 0.5f))
                {
                    // Launch: hand the bike and colour to the screen at index 15, cast to
                    // screenDriving. Then restore this screen's default pose, swap the two
                    // IsActive flags, load the maze level with difficulty 0, 1 or 2 chosen from
                    // the current state, and call Reset2 and Activate on that screen, in that
                    // order.
                    PlaySFX(sfxMenuSelect);

                    (bxGame.screenManager.screens[15] as screenDriving).selectedBike = selectedBike;
                    (bxGame.screenManager.screens[15] as screenDriving).selectedBikeColor = selectedBikeColor;

                    // The default pose is restored now, so the menu camera starts from it when
                    // this screen becomes active again.
                    cameraPosition = new Vector3(524, 6, 248);
                    cameraPoint = new Vector3(528, 4, 221);

                    IsActive = false;
                    bxGame.screenManager.screens[15].IsActive = true;


                    // state still holds the bike-select state here, because nothing on this path
                    // has called SwitchState.
                    switch (state)
                    {
                        //quick

                        case (int)menuState.BikeSelect:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 0, selectedLevel);
                            break;

                        // tough

                        case (int)menuState.BikeSelectTough:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 1, selectedLevel);
                            break;

                        // extreme

                        case (int)menuState.BikeSelectExtreme:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 2, selectedLevel);
                            break;
                    }

                    ((bxGame.screenManager.screens[15]) as screenDriving).Reset2();

                    ((bxGame.screenManager.screens[15]) as screenDriving).Activate();

                    uiFade = 1;
                }

                // Back returns to the page before bike select: BikeSelect goes to
                // SelectLevelArena, and the Tough and Extreme variants go back to their level
                // grids.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    MenuSelection = 0;

                    switch (state)
                    {
                        case (int)menuState.BikeSelect: SwitchState((int)menuState.SelectLevelArena); break;
                        case (int)menuState.BikeSelectTough: SwitchState((int)menuState.ToughSelect); break;
                        case (int)menuState.BikeSelectExtreme: SwitchState((int)menuState.ExtremeSelect); break;
                    }

                    uiFade = 1;

                    // The default pose is written back for the menu states' sway, and the swing
                    // fields are reset to match it.
                    cameraPosition = new Vector3(524, 6, 248);
                    cameraPoint = new Vector3(528, 4, 221);

                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }

                // The right stick or the arrow keys step through the bikes through the repeat
                // checks, with the argument 1000; each step works like the matching region press.
                if (bxGame.inputManager.IsRepeatButtonPress(Buttons.RightThumbstickLeft, 1000, null, out playerIndex) || bxGame.inputManager.IsRepeatKeyPress(Keys.Left, 1000, null, out playerIndex))
                {
                    selectedBike--;

                    if (selectedBike < 0)
                        selectedBike = 2;

                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }

                if (bxGame.inputManager.IsRepeatButtonPress(Buttons.RightThumbstickRight, 1000, null, out playerIndex) || bxGame.inputManager.IsRepeatKeyPress(Keys.Right, 1000, null, out playerIndex))
                {
                    selectedBike++;

                    if (selectedBike > 2)
                        selectedBike = 0;

                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }

                // X on the pad, with argument 250, or the Up key, with 1000, cycles the colour the
                // same way as the top-middle region.
                if (bxGame.inputManager.IsRepeatButtonPress(Buttons.X, 250, null, out playerIndex) || bxGame.inputManager.IsRepeatKeyPress(Keys.Up, 1000, null, out playerIndex))
                {
                    selectedBikeColor++;

                    if (selectedBikeColor == 7)
                        selectedBikeColor = 0;

                    selectedBikeHue = Lanralin.Game.positronBike.Colors[selectedBikeColor];
                }

                // The confirm keys launch the race exactly as the bottom-middle region does.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                   bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) ||
                   bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    PlaySFX(sfxMenuSelect);

                    (bxGame.screenManager.screens[15] as screenDriving).selectedBike = selectedBike;
                    (bxGame.screenManager.screens[15] as screenDriving).selectedBikeColor = selectedBikeColor;

                    cameraPosition = new Vector3(524, 6, 248);
                    cameraPoint = new Vector3(528, 4, 221);

                    IsActive = false;
                    bxGame.screenManager.screens[15].IsActive = true;


                    switch (state)
                    {
                        //quick

                        case (int)menuState.BikeSelect:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 0, selectedLevel);
                            break;

                        // tough

                        case (int)menuState.BikeSelectTough:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 1, selectedLevel);
                            break;

                        // extreme

                        case (int)menuState.BikeSelectExtreme:
                            ((bxGame.screenManager.screens[15]) as screenDriving).LoadLevel(gameMode.Maze, 2, selectedLevel);
                            break;
                    }

                    ((bxGame.screenManager.screens[15]) as screenDriving).Reset2();

                    ((bxGame.screenManager.screens[15]) as screenDriving).Activate();

                    uiFade = 1;
                }

                // The wider set of cancel inputs, with the same destinations and resets as Back
                // above.
                if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.B, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Back, null, out playerIndex))
                {
                    PlaySFX(sfxMenuCancel);

                    menuSelection = 0;

                    switch (state)
                    {
                        case (int)menuState.BikeSelect: SwitchState((int)menuState.SelectLevelArena); break;
                        case (int)menuState.BikeSelectTough: SwitchState((int)menuState.ToughSelect); break;
                        case (int)menuState.BikeSelectExtreme: SwitchState((int)menuState.ExtremeSelect); break;
                    }

                    uiFade = 1;

                    cameraPosition = new Vector3(524, 6, 248);
                    cameraPoint = new Vector3(528, 4, 221);

                    cameraLerpPosition = cameraPosition;
                    cameraLerpTarget = cameraPoint;
                    cameraLerpMult = 0.002f;
                    cameraLerpMultAdd = 0.002f;
                }

                // Recolours all three bikes on every bike-select input call. The highlighted bike
                // gets selectedBikeHue with saturation and brightness 1; the others become grey at
                // half brightness.
                for (int i = 0; i < 3; i++)
                {
                    if (i == selectedBike)
                    {
                        bikes[i].SetHSB(selectedBikeHue, selectedBikeS, selectedBikeB);
                    }
                    else
                        bikes[i].SetHSB(0, 0, 0.5f);
                }
            }
        }

        /// <summary>
        /// Redraws the current state's page into rtMenu, then returns drawing to the back buffer;
        /// the bike-select states have no branch here and leave rtMenu as it was. Every page uses
        /// the same steps: bind rtMenu, clear to black, draw sprites in Immediate mode with
        /// non-premultiplied blending, then unbind.
        /// </summary>
        public void PreDrawMenu()
        {
            float alpha = 1;

            int t = state;

            if (t == (int)menuState.Start)
            {
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.Draw(txLogo, Vector2.Zero, Color.White);
                // "Press Start" is centred on x 512 of the 1024-wide target by subtracting half
                // its measured width. Its alpha is sin(uiFade), so it pulses as Update grows
                // uiFade.
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press Start", new Vector2(256 * 2 - sfMicrogamma44.MeasureString("Press Start").X / 2f, 155), Color.White * (float)Math.Sin(uiFade));

                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
            else if (t == (int)menuState.ModeSelect)
            {
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                // The highlighted column draws at alpha 1 and the others at 0.75, and alpha also
                // sets position and size. Label y = 128 + 70 × alpha gives 198 against 180.5,
                // label scale alpha / 1.45 gives about 0.69 against 0.52, and the icon sits at y
                // 96 against 104.
                if (menuSelection == 0)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                // Each string is drawn with its origin at half its measured size, so the position
                // given is the string's centre.
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "ARENA", new Vector2(128, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("ARENA") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/36", new Vector2(128, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/36") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                // Point sampling keeps the icon's pixel edges sharp when its 16-pixel cell is
                // scaled by 10 × alpha, which is 160 pixels at full alpha. Immediate sort mode is
                // what lets these sampler switches take effect between individual draws.
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                bxGame.spriteBatch.Draw(txMenu, new Vector2(128, 128 - 32 * alpha), new Rectangle(0, 0, 16, 16), Color.White * alpha, 0, new Vector2(8, 8), 10 * alpha, SpriteEffects.None, 0);

                if (menuSelection == 1)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                // The three columns are centred at x 128, 512 and 256 × 2 × 2 − 128 = 896.
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "MAZE", new Vector2(256 * 2, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("MAZE") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/108", new Vector2(256 * 2, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/108") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                bxGame.spriteBatch.Draw(txMenu, new Vector2(256 * 2, 128 - 32 * alpha), new Rectangle(16, 0, 16, 16), Color.White * alpha, 0, new Vector2(8, 8), 10 * alpha, SpriteEffects.None, 0);

                if (menuSelection == 2)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "RACE", new Vector2(256 * 2 * 2 - 128, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("RACE") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/36", new Vector2(256 * 2 * 2 - 128, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/36") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                bxGame.spriteBatch.Draw(txMenu, new Vector2(256 * 2 * 2 - 128, 128 - 32 * alpha), new Rectangle(32, 0, 16, 16), Color.White * alpha, 0, new Vector2(8, 8), 10 * alpha, SpriteEffects.None, 0);

                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
            else if (t == (int)menuState.SpeedSelect)
            {
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                // Notice pages draw three fixed lines at scale 0.7, centred on x 512 at y 83, 128
                // and 173, 45 apart.
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "SORRY,", new Vector2(256 * 2, 83), Color.White, 0, sfMicrogamma44.MeasureString("SORRY,") / 2f, 0.7f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "ARENA MODE IS DISABLED", new Vector2(256 * 2, 128), Color.White, 0, sfMicrogamma44.MeasureString("ARENA MODE IS DISABLED") / 2f, 0.7f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "IN THIS DEMO", new Vector2(256 * 2, 173), Color.White, 0, sfMicrogamma44.MeasureString("IN THIS DEMO") / 2f, 0.7f, SpriteEffects.None, 0);

                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
            else if (t == (int)menuState.RacingSelect)
            {
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "SORRY,", new Vector2(256 * 2, 83), Color.White, 0, sfMicrogamma44.MeasureString("SORRY,") / 2f, 0.7f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "RACE MODE IS DISABLED", new Vector2(256 * 2, 128), Color.White, 0, sfMicrogamma44.MeasureString("RACE MODE IS DISABLED") / 2f, 0.7f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "IN THIS DEMO", new Vector2(256 * 2, 173), Color.White, 0, sfMicrogamma44.MeasureString("IN THIS DEMO") / 2f, 0.7f, SpriteEffects.None, 0);

                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
            else if (t == (int)menuState.SelectLevelArena)
            {
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                if (menuSelection == 0)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "QUICK", new Vector2(128, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("QUICK") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/36", new Vector2(128, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/36") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                // The Quick icon is the 16-pixel cell at (48, 0), scaled by 10 × alpha.
                bxGame.spriteBatch.Draw(txMenu, new Vector2(128, 128 - 32 * alpha), new Rectangle(48, 0, 16, 16), Color.White * alpha, 0, new Vector2(8, 8), 10 * alpha, SpriteEffects.None, 0);

                if (menuSelection == 1)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "TOUGH", new Vector2(256 * 2, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("TOUGH") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/36", new Vector2(256 * 2, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/36") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                // The Tough icon is a 24-pixel cell scaled by 20/3 × alpha, and Extreme's 32-pixel
                // cell is scaled by 5 × alpha. At alpha 1 all three icons come out 160 pixels
                // wide, matching the 16 × 10 icons on ModeSelect.
                bxGame.spriteBatch.Draw(txMenu, new Vector2(256 * 2, 128 - 32 * alpha), new Rectangle(32, 16, 24, 24), Color.White * alpha, 0, new Vector2(12, 12), 20 / 3f * alpha, SpriteEffects.None, 0);

                if (menuSelection == 2)
                    alpha = 1f;
                else alpha = 0.75f;

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "EXTREME", new Vector2(256 * 2 * 2 - 128, 128 + 70 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("EXTREME") / 2f, alpha / 1.45f, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "% 0/36", new Vector2(256 * 2 * 2 - 128, 128 + 98 * alpha), Color.White * alpha, 0, sfMicrogamma44.MeasureString("% 0/36") / 2f, alpha / 2.3f, SpriteEffects.None, 0);
                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;
                bxGame.spriteBatch.Draw(txMenu, new Vector2(256 * 2 * 2 - 128, 128 - 32 * alpha), new Rectangle(0, 16, 32, 32), Color.White * alpha, 0, new Vector2(16, 16), 5 * alpha, SpriteEffects.None, 0);


                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
            else if (t == (int)menuState.QuickSelect || t == (int)menuState.ToughSelect || t == (int)menuState.ExtremeSelect)
            {
                // Level grid: six borders per row, centred at x = 72 + 176 × i for i from 0 to 5
                // (72 to 952), with rows at y 64 and 192. Each border is scaled by 0.28125 × 0.2
                // about its (256, 256) origin, and the numbers 1 to 12 are drawn centred on the
                // same points.
                bxGame.device.SetRenderTarget(rtMenu);
                bxGame.device.Clear(Color.Black);

                bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                bxGame.device.SamplerStates[0] = SamplerState.PointClamp;

                // alpha stays 1, so every border and number draws at full strength; the same grid
                // serves all three difficulties.
                alpha = 1;
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72, 64), null, Color.White, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f), SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176, 64), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 2, 64), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 3, 64), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 4, 64), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 5, 64), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);

                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 2, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 3, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 4, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.Draw(txMenuBorder, new Vector2(72 + 176 * 5, 64 + 128), null, Color.White * alpha, 0, new Vector2(256, 256), new Vector2(0.28125f, 0.2f) * alpha, SpriteEffects.None, 0);

                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;

                alpha = 1;
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "1", new Vector2(72, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("1") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "2", new Vector2(72 + 176, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("2") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "3", new Vector2(72 + 176 * 2, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("3") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "4", new Vector2(72 + 176 * 3, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("4") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "5", new Vector2(72 + 176 * 4, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("5") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "6", new Vector2(72 + 176 * 5, 64), Color.White * alpha, 0, sfMicrogamma44.MeasureString("6") / 2f, alpha, SpriteEffects.None, 0);

                bxGame.spriteBatch.DrawString(sfMicrogamma44, "7", new Vector2(72, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("7") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "8", new Vector2(72 + 176, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("8") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "9", new Vector2(72 + 176 * 2, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("9") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "10", new Vector2(72 + 176 * 3, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("10") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "11", new Vector2(72 + 176 * 4, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("11") / 2f, alpha, SpriteEffects.None, 0);
                bxGame.spriteBatch.DrawString(sfMicrogamma44, "12", new Vector2(72 + 176 * 5, 64 + 128), Color.White * alpha, 0, sfMicrogamma44.MeasureString("12") / 2f, alpha, SpriteEffects.None, 0);

                bxGame.spriteBatch.End();

                bxGame.device.SetRenderTarget(null);
            }
        }


        /// <summary>
        /// Marks the menu page for redraw before passing the new state to the base class, so every
        /// transition made through Input or Update sets bPreDrawMenu.
        /// </summary>
        public override void SwitchState(int newState)
        {
            bPreDrawMenu = true;

            base.SwitchState(newState);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        public override void Draw()
        {
            // The page is rebuilt into rtMenu on every Draw before the scene pass starts. That way
            // the quad samples this frame's page, and the render-target switch happens outside
            // renderManager's Start and End.
            PreDrawMenu();
            bPreDrawMenu = false;

            // The clear colour is Positron.SkyColour as it stands after Positron.UpdateSky has
            // run.
            Positron.UpdateSky();
            bxGame.device.Clear(Positron.SkyColour);

            bxGame.renderManager.Start();

            // The scene holds the level, the background bike and the three selectable bikes added
            // in Initialize.
            bxGame.renderManager.RenderScene(sceneID, camera);

            int t = state;

            // The menu quad is drawn only in the eight menu states; bike select shows the scene
            // alone.
            if (t == (int)menuState.Start || t == (int)menuState.ModeSelect || t == (int)menuState.SpeedSelect || t == (int)menuState.RacingSelect || t == (int)menuState.SelectLevelArena || t == (int)menuState.ExtremeSelect || t == (int)menuState.QuickSelect || t == (int)menuState.ToughSelect)
            {

                // The quad fades in while fTimer is under 1000; for example, an fTimer of 250
                // gives alpha 0.25.
                float alpha = 1;

                // fade in
                if (fTimer < 1000) alpha = fTimer / 1000f;

                // Additive blending with depth testing off: black in rtMenu adds nothing, so only
                // the page's text and icons show over the scene, and scene geometry neither hides
                // the quad nor is hidden by it.
                bxGame.device.BlendState = BlendState.Additive;
                bxGame.device.DepthStencilState = DepthStencilState.None;
                bxGame.device.SamplerStates[0] = SamplerState.AnisotropicClamp;

                //ui
                fxMenu.View = camera.viewMatrix;
                // The quad uses the scene camera's view and projection, so it appears in the world
                // at its vertex positions.
                fxMenu.Projection = camera.projectionMatrix;

                fxMenu.World = Matrix.Identity;
                // First pass: the full copy, at white times alpha.
                fxMenu.DiffuseColor = Color.White.ToVector3() * alpha;

                fxMenu.CurrentTechnique.Passes[0].Apply();
                bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, menuVerts, 0, 2);

                // The second pass mirrors the quad in Y, moving it from 2..10 to −10..−2, below
                // the ground plane at y 0. It draws at 0.15 brightness as a dim reflection under
                // the panel.
                fxMenu.World = Matrix.CreateScale(new Vector3(1, -1, 1));
                fxMenu.DiffuseColor = new Vector3(0.15f, 0.15f, 0.15f) * alpha;

                fxMenu.CurrentTechnique.Passes[0].Apply();
                bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, menuVerts, 0, 2);

            }

            // The ground is drawn after the quad, reading depth without writing it.
            bxGame.device.DepthStencilState = DepthStencilState.DepthRead;
            level1.RenderGround(ref camera);

            // Closes the scene pass, runs post-processing (including the bloom preset set
            // earlier), then presents the result.
            bxGame.renderManager.End();

            // Post Processing
            bxGame.renderManager.PostProcess();

            bxGame.renderManager.DrawToScreen();
        }
        #endregion
    }
}
