/*
 * Runs a single-player maze driving screen: three bike renderables and one level live in a scene
 * created at start-up, but only the selected bike is shown and driven. Randomize and Reset2 load a
 * maze, place the bike at the first start position and enter state 1, where Update flies the
 * camera from above the exit down to the bike and plays a voiced countdown before switching to
 * state 2. In state 2 Update advances two clocks and tests the bike through CheckCollisions. After
 * a crash it restarts with a new colour and track via Reset, and on reaching the exit it enters
 * state 5. Input steers and picks mazes. Draw renders scene, ground and particles, then overlays
 * the countdown, the times or the victory text through the shared sprite batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lanralin.Engine;
using ProjectMercury;
using Range = ProjectMercury.Range;

namespace Lanralin.Game
{
    /// <summary>
    /// Behaviour follows the inherited numeric state: 1 is the intro and countdown, 2 is driving
    /// and 5 is the victory screen; 3 and 4 do nothing here, and 6 only listens for Escape.
    /// </summary>
    class screenDriving : bxScreen
    {
        /// <summary>
        /// Folder name inserted into every voice path in Initialize, so all cues come from one
        /// voice set.
        /// </summary>
        const String voice = "Male";

        /// <summary>
        /// Index returned by sceneManager.Add; the bikes and the level are added to that scene, and
        /// Update and Draw use it to update and render them.
        /// </summary>
        int sceneID;

        /// <summary>
        /// Rebuilt by Initialize, Reset and Reset2; Update repositions it every frame in states 1,
        /// 2 and 5.
        /// </summary>
        bxFPSCamera camera;

        private Texture2D txLogo;
        Vector2 v2Positron = new Vector2(1150, 955);
        Vector2 v2Telberel = new Vector2(40, 10);

        /// <summary>
        /// Total run time since the last Reset2; Reset leaves it running across crashes, and
        /// RenderTime formats it into time as minutes, seconds and milliseconds.
        /// </summary>
        float ms;
        String time;

        /// <summary>
        /// Time of the current attempt; cleared by both Reset2 and Reset, so it restarts after
        /// every crash, and RenderTime formats it into time2.
        /// </summary>
        float ms2;
        String time2;

        /// <summary>
        /// Index into bikes, 0 to 2; both Randomize overloads set it to 1.
        /// </summary>
        public int selectedBike = 0;
        /// <summary>
        /// Index into positronBike.Colors, also used as the base of the track choice taken % 7 in
        /// Reset and Reset2.
        /// </summary>
        public int selectedBikeColor = 0;

        bxBike[] bikes;
        bxLevel level1;

        SpriteFont sfMicrogamma28;
        SpriteFont sfMicrogamma44;

        /// <summary>
        /// Five crash cues and four completion cues; callers pick one with a random index scaled by
        /// the array length.
        /// </summary>
        SoundEffect[] sfxReset, sfxComplete;
        SoundEffect sfxCountdown3, sfxCountdown2, sfxCountdown1, sfxCountdownGo, sfxReachTheExit;

        /// <summary>
        /// Screen anchors for centred text, computed once in Initialize from the back buffer size.
        /// </summary>
        Vector2 v2TimePos;
        Vector2 v2MessagePos;

        Texture2D telberelLogo;

        float bikeHue;

        /// <summary>
        /// Builds the scene, three hidden idle bikes, the sounds and a first camera; the level is
        /// created in LoadContent instead, so LoadContent has to run before Reset, Reset2 or
        /// LoadLevel.
        /// </summary>
        public override void Initialize()
        {
            isActive = false;
            stopDraw = true;
            stopUpdate = true;
            stopInput = true;

            sceneID = bxGame.sceneManager.Add();
           
            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];

            // All three bikes exist for the life of the screen; switching bikes only changes which
            // one is visible and driven.
            bikes = new bxBike[3];
            for (int i = 0; i < 3; i++)
            {
                bikes[i] = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(i + 1, 0)) as bxBike;
                bikes[i].bTrailEnabled = true;
                bikes[i].driving = false;
                bikes[i].visible = false;
            }

#region Logo
            txLogo = bxGame.content.Load<Texture2D>("textures\\gamelogo\\positron");
            telberelLogo = bxGame.content.Load<Texture2D>("textures\\retroburnlogo\\retroburnlogo");
#endregion

#region SFX
            sfxReset = new SoundEffect[5];
            sfxReset[0] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reset 1");
            sfxReset[1] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reset 2");
            sfxReset[2] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reset 3");
            sfxReset[3] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reset 4");
            sfxReset[4] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reset 5");

            sfxComplete = new SoundEffect[4];
            sfxComplete[0] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\maze\awesome");
            sfxComplete[1] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\maze\amazing");
            sfxComplete[2] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\maze\impressive");
            sfxComplete[3] = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\maze\stunning");

            sfxReachTheExit = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\Reach The Exit");

            sfxCountdown3 = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\countdown\3");
            sfxCountdown2 = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\countdown\2");
            sfxCountdown1 = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\countdown\1");
            sfxCountdownGo = bxGame.content.Load<SoundEffect>(@"audio\voices\" + voice + @"\countdown\Go");
#endregion

            // A first view only; Reset and Reset2 replace it with a camera whose fourth argument
            // is 110 instead of 70, and Update sets its position every frame.
            camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 70, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

            // Integer division happens before the multiply: a 720-pixel-high buffer gives 720 / 20
            // * 3 = 108 for the time row and 216 for the message row, both centred horizontally.
            v2TimePos = new Vector2(
                bxGame.device.PresentationParameters.BackBufferWidth / 2,
                bxGame.device.PresentationParameters.BackBufferHeight / 20 * 3);

            v2MessagePos = new Vector2(
                bxGame.device.PresentationParameters.BackBufferWidth / 2,
                bxGame.device.PresentationParameters.BackBufferHeight / 20 * 6);
        }

        /// <summary>
        /// Prepares a freshly loaded maze for the intro: it clears both clocks and enters state 1,
        /// with the bike placed at start position 0 but left stopped until the countdown ends.
        /// </summary>
        public void Reset2()
        {
            level1.startScale = 0;
            SwitchState(1);
            ms = 0;
            ms2 = 0;

            // Only the selected bike is reset; the other two are hidden and their trails turned
            // off.
            for (int i = 0; i < 3; i++)
                if (i == selectedBike)
                {
                    bikes[i].Reset(selectedBikeColor);
                }
                else
                {
                    bikes[i].visible = false;
                    bikes[i].bTrailEnabled = false;
                }

            level1.SetGroundHue(positronBike.Colors[selectedBikeColor]);
            // For NextFloat values in [0, 1), the truncated product is 0 to 3, so the offset is 2
            // to 5 and the track is never the colour index or either neighbour mod 7; colour 6
            // with offset 2 gives (6 + 2) % 7 = 1.
            int track = (selectedBikeColor + ((int)(bxGame.random.NextFloat() * 3.9f) + 2)) % 7;
            level1.Reset(track);

            int start = 0;
            bikes[selectedBike].Position = level1.startPositions[start].Position;
            bikes[selectedBike].Rotation = level1.startPositions[start].Rotation;
            bikes[selectedBike].driving = true;

            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];

            camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 110, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

            // Driving is switched back off after placement and the bike stopped, so it stays still
            // through state 1; Update sets driving true when the countdown reaches Go.
            bikes[selectedBike].driving = false;
            bikes[selectedBike].Stop();
        }


        /// <summary>
        /// Restarts after a crash without leaving state 2 and without the intro: the particle
        /// spirals take the colour the bike had, a new colour and track are chosen, and only the
        /// attempt clock ms2 is cleared while ms keeps counting.
        /// </summary>
        public void Reset()
        {
            // Each channel's range has equal bounds, so the emitters release one fixed colour,
            // read before selectedBikeColor changes below.
            ColourRange colourRange = new ColourRange();
            colourRange.Red = new Range(bikes[selectedBike].hsbColor.Color.R, (float)bikes[selectedBike].hsbColor.Color.R);
            colourRange.Green = new Range(bikes[selectedBike].hsbColor.Color.G, (float)bikes[selectedBike].hsbColor.Color.G);
            colourRange.Blue = new Range(bikes[selectedBike].hsbColor.Color.B, (float)bikes[selectedBike].hsbColor.Color.B);

            for (int i = 0; i < level1.peSpiralExit.Emitters.Count; i++)
                level1.peSpiralExit.Emitters[i].ReleaseColour = colourRange;

            for (int i = 0; i < level1.peSpiral2.Emitters.Count; i++)
                level1.peSpiral2.Emitters[i].ReleaseColour = colourRange;

            // Scaled by 7 to match the seven slots the track choice wraps around with % 7.
            selectedBikeColor = (int)(bxGame.random.NextFloat() * 7);

            bikes[selectedBike].Reset(selectedBikeColor);

            ms2 = 0;

            level1.SetGroundHue(positronBike.Colors[selectedBikeColor]);
            int track = (selectedBikeColor + ((int)(bxGame.random.NextFloat() * 3.9f) + 2)) % 7;
            level1.Reset(track);

            int start = 0;
            bikes[selectedBike].Position = level1.startPositions[start].Position;
            bikes[selectedBike].Rotation = level1.startPositions[start].Rotation;
            // Unlike Reset2, driving stays true here, so the bike can be steered again at once.
            bikes[selectedBike].driving = true;

            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];

            camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 110, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

            for (int i = 0; i < 3; i++)
                if (i == selectedBike)
                {
                    bikes[i].Reset(selectedBikeColor);
                }
                else
                {
                    bikes[i].visible = false;
                    bikes[i].bTrailEnabled = false;
                }
        }

        /// <summary>
        /// Creates the level renderable in the screen's scene; Reset, Reset2 and LoadLevel all
        /// dereference level1.
        /// </summary>
        public override void LoadContent()
        {
            sfMicrogamma28 = bxGame.content.Load<SpriteFont>("fonts\\microgammad_28");
            sfMicrogamma44 = bxGame.content.Load<SpriteFont>("fonts\\microgammad_44");

            level1 = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxLevel()) as bxLevel;
        }

        public void Activate()
        {
            IsActive = true;
        }

        /// <summary>
        /// Loads maze number level from the quick, tough or extreme folder for set 0, 1 or 2, each
        /// with its own numeric parameters for bxLevel.LoadLevel; for any other mode or set nothing
        /// is loaded and only the bike hiding takes effect.
        /// </summary>
        public void LoadLevel(gameMode mode, int set, int level)
        {
            for (int i = 0; i < bikes.Length; i++)
                bikes[i].visible = false;

            switch (mode)
            {
                case gameMode.Maze:
                    switch (set)
                    {
                        case 0:
                            level1.LoadLevel(@"levels\maze\quick\" + level, 200, 15, 40, 400, 600, 300, 350);
                            break;
                        case 1:
                            level1.LoadLevel(@"levels\maze\tough\" + level, 150, 15, 35, 400, 600, 250, 350);
                            break;
                        case 2:
                            level1.LoadLevel(@"levels\maze\extreme\" + level, 100, 15, 30, 400, 600, 200, 350);
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        public override void UnloadContent()
        {

         
        }

        /// <summary>
        /// Each call plays a new instance, which the framework recycles when it ends, so cues can
        /// overlap, and every cue plays at half volume.
        /// </summary>
        private void PlaySFX(SoundEffect se)
        {
            se.Play(0.5f, 0, 0);
        }

        /// <summary>
        /// Keeps only the selected bike visible and updates the scene, then runs the logic for the
        /// current state.
        /// </summary>
        public override void Update()
        {
            base.Update();

            for (int i = 0; i < 3; i++)
                if (i == selectedBike)
                {
                    bikes[i].visible = true; 
                   
                }
                else
                    bikes[i].visible = false;

            bxGame.sceneManager.scenes[sceneID].Update();

            switch (state)
            {
                case 1:
                    {
                        level1.Update();

                        // d runs from 0 to π as fTimer goes 0 to 8000; x1 = sin(d − π/2) = −cos d
                        // goes −1 to 1, so i2 eases from 0 to 1, slowly at both ends; at fTimer
                        // 4000, i2 = 0.5.
                        float d = fTimer * MathHelper.Pi / 8000;
                        float x1 = (float)Math.Sin(d - MathHelper.PiOver2);

                        float i2 = (x1 + 1) / 2;

                        // Height above the exit is 50 + 500·sin d: 50 at the start, 550 at fTimer
                        // 4000, back to 50 at 8000.
                        Vector3 v3 = level1.exitPosition + Vector3.Up * (50 + 500 * (float)Math.Cos(d - MathHelper.PiOver2));
                        // Look target: the exit until fTimer 2000, then sliding toward the bike
                        // and reaching it at 8000, where (8000 − 2000) / 6000 = 1.
                        Vector3 v0 = (fTimer < 2000) ? level1.exitPosition : ((fTimer < 2000) ? level1.exitPosition : Vector3.Lerp(level1.exitPosition, bikes[selectedBike].Position, (float)(fTimer - 2000) / 6000));
                        // Rotating the bike-to-camera vector a quarter turn about Y gives a
                        // sideways direction; the camera point is pushed 1.5 grid cells along it,
                        // so the approach comes in from the side.
                        Vector3 v2 = Vector3.Transform(v3 - bikes[selectedBike].Position, Matrix.CreateRotationY(MathHelper.PiOver2));
                        v2.Normalize();
                        v3 += v2 * level1.gridSize * 1.5f;

                        // Follow-camera values are set first; before fTimer 8000 they are
                        // overwritten below, and afterwards they stand.
                        camera.Position = bikes[selectedBike].cameraPosition;
                        camera.LookAt(bikes[selectedBike].cameraPoint);

                        // Ties the exit cue to firstFrame, so it is played on that frame only.
                        if (firstFrame)
                            PlaySFX(sfxReachTheExit);

                        if (fTimer < 8000)
                        {
                            // Blends from the overhead point at i2 = 0 to the bike's own camera at
                            // i2 = 1, so the fly-in ends on the driving view.
                            camera.Position = Vector3.Lerp(v3, bikes[selectedBike].cameraPosition, i2);
                            camera.LookAt(Vector3.Lerp(v0, bikes[selectedBike].cameraPoint, i2));

                            float BS, SS;
                            float BE, SE;

                            // Start values use iPathStart and end values use iPathMax − 1 in the
                            // same linear formula over the level's min and max brightness and
                            // saturation.
                            BS = level1.fMaxB / level1.iPathMax * (level1.iPathMax - level1.iPathStart) + level1.fMinB;
                            SS = level1.fMaxS / level1.iPathMax * (level1.iPathMax - level1.iPathStart) + level1.fMinS;
                            BE = level1.fMaxB / level1.iPathMax * (level1.iPathMax - 1) + level1.fMinB;
                            SE = level1.fMaxS / level1.iPathMax * (level1.iPathMax - 1) + level1.fMinS;

                            // At fTimer 0 the colour sits at the end values and at 8000 it reaches
                            // the start values, moving linearly; the grid copies only the
                            // brightness.
                            level1.hsbColor.B = BS + (BE - BS) / 8000 * (8000 - fTimer);
                            level1.hsbColor.S = SS + (SE - SS) / 8000 * (8000 - fTimer);
                            level1.hsbGrid.B = BS + (BE - BS) / 8000 * (8000 - fTimer);
                        }
                        else if (fTimer > 9000 && fTimer < 10000)
                        {
                            // Each countdown branch plays its cue and pushes fTimer forward 1000,
                            // so its own window no longer matches and the cue plays once: 9000
                            // jumps past 10000, where Draw shows a shrinking 3; 11000 jumps past
                            // 12000 for 2; 13000 past 14000 for 1; after 15000 comes Go. From 9000
                            // to Go about 3000 of time passes although fTimer reads 15000.
                            PlaySFX(sfxCountdown3);
                            fTimer += 1000;
                        }
                        else if (fTimer > 11000 && fTimer < 12000)
                        {
                            PlaySFX(sfxCountdown2);
                            fTimer += 1000;
                        }
                        else if (fTimer > 13000 && fTimer < 14000)
                        {
                            PlaySFX(sfxCountdown1);
                            fTimer += 1000;
                        }
                        else if (fTimer > 15000)
                        {
                            PlaySFX(sfxCountdownGo);
                            // Driving starts only here, together with the switch to state 2.
                            SwitchState(2);
                            bikes[selectedBike].driving = true;
                        }
                        break;
                    }
                
                case 2:
                    {
                        level1.Update();

                        #region Check For Complete or Collision

                        // After a crash the bike reports collided; the restart waits until
                        // collisionScale is below collisionScaleRate, so it is delayed until
                        // bxBike reaches that point.
                        if (bikes[selectedBike].collided)
                        {
                            if (bikes[selectedBike].collisionScale < bikes[selectedBike].collisionScaleRate)
                            {
                                Reset();
                            }
                        }

                        // Both clocks keep running while the bike is crashed, so time lost in a
                        // crash counts toward the attempt and the total; they stop once state 5 is
                        // entered.
                        ms += bxGame.deltaTime;
                        ms2 += bxGame.deltaTime;

                        // Tested only while driving, so a bike already stopped by a crash is not
                        // hit again.
                        if (bikes[selectedBike].driving)
                            CheckCollisions();

                        Vector3 exitDistance = level1.exitPosition - bikes[selectedBike].Position;
                        // Coming within half a grid cell of the exit stops the bike, plays one of
                        // the four completion cues and enters the victory state, which freezes
                        // both clocks.
                        if (exitDistance.Length() < level1.gridSize / 2)
                        {
                            bikes[selectedBike].Stop();

                            int rnd = (int)(bxGame.random.NextFloat() * 4);
                            PlaySFX(sfxComplete[rnd]);
                            SwitchState(5);
                        }

                        #endregion

                        camera.Position = bikes[selectedBike].cameraPosition;
                        camera.LookAt(bikes[selectedBike].cameraPoint);

                        level1.UpdatePosition(bikes[selectedBike].Position);
                    }
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    // The victory state only keeps the camera on the stopped bike; leaving it is
                    // handled in Input.
                    camera.Position = bikes[selectedBike].cameraPosition;
                    camera.LookAt(bikes[selectedBike].cameraPoint);
                    break;
                  
                default:
                    break;
            }

            
        }

        /// <summary>
        /// Runs the bike's own check first, with a third argument of 3, and answers a hit with
        /// Collided; then the level's check, answered with Collided2. Either hit stops driving and
        /// plays one of five crash cues.
        /// </summary>
        private void CheckCollisions()
        {
            Vector3 fw1, fw2;

            // fw1 and fw2 are opposite corners of the bike's footprint, 13.59 ahead and 2.75 left,
            // and 13.59 behind and 2.75 right; only X and Z are passed on, so height is ignored.
            fw1 = bikes[selectedBike].Position + (bikes[selectedBike].Forward * 13.59f + bikes[selectedBike].Left * 2.75f);
            fw2 = bikes[selectedBike].Position + (bikes[selectedBike].Forward * -13.59f - bikes[selectedBike].Left * 2.75f);
            bool coll = bikes[selectedBike].CheckCollision(new Vector2(fw1.X, fw1.Z), new Vector2(fw2.X, fw2.Z), 3);
            if (coll)
            {
                bikes[selectedBike].driving = false;

                bikes[selectedBike].Collided();

                int rnd = (int)(bxGame.random.NextFloat() * 5);
                PlaySFX(sfxReset[rnd]);
                // Returning skips the level test, so a frame gets at most one crash response.
                return;
            }

            coll = level1.CheckCollision(new Vector2(fw1.X, fw1.Z), new Vector2(fw2.X, fw2.Z));
            if (coll)
            {
                bikes[selectedBike].driving = false;

                bikes[selectedBike].Collided2();

                int rnd = (int)(bxGame.random.NextFloat() * 5);
                PlaySFX(sfxReset[rnd]);
                return;
            }
        }

        /// <summary>
        /// Global keys come first, then per-state controls; turning works only while driving in
        /// state 2.
        /// </summary>
        public override void Input()
        {
            #region Time Dilation

            // Dilation is reassigned on every call, so 32 and 0.5 last only while P or O is held,
            // and P wins if both are held.
            if (bxGame.inputManager.IsRepeatKeyPress(Keys.P, 0, null, out this.playerIndex))
            {
                bxGame.timeDilation = 32;
            }
            else if (bxGame.inputManager.IsRepeatKeyPress(Keys.O, 0, null, out this.playerIndex))
            {
                bxGame.timeDilation = 0.5f;
            }
            else
            {
                bxGame.timeDilation = 1;
            }

            #endregion

            // Holding H raises the bike's hue by one each time the repeat check fires, with 100 as
            // its delay argument.
            if (bxGame.inputManager.IsRepeatKeyPress(Keys.H, 100, null, out playerIndex))
            {
                bikes[selectedBike].SetHue(bikes[selectedBike].hsbColor.H + 1);
            }

            switch (state)
            {
                case 2:
                    if (bikes[selectedBike].driving)
                    {
                        // The argument sets (0, 0, 0.5, 1) and (0.5, 0, 1, 1) split a unit area at
                        // 0.5: the first half turns by +π/2, the second by −π/2, and else-if
                        // allows only one of them per frame.
                        if (bxGame.inputManager.IsPressed(0, 0, 0.5f, 1))
                        {
                            bikes[selectedBike].Turn(MathHelper.PiOver2);
                        }
                        else if (bxGame.inputManager.IsPressed(0.5f, 0, 1, 1))
                        {
                            bikes[selectedBike].Turn(-MathHelper.PiOver2);
                        }
                    }

                    if (bxGame.inputManager.IsNewKeyPress(Keys.C, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.Y, null, out playerIndex))
                    {
                        bikes[selectedBike].NextCamera();
                    }

                    // Randomize(int) sets selectedBike to 1, so what lasts from keys 1 to 3 is the
                    // maze set passed on: 0 quick, 1 tough, 2 extreme.
                    if (bxGame.inputManager.IsNewKeyPress(Keys.D1, null, out playerIndex))
                    {
                        selectedBike = 0;
                        Randomize(0);
                    }
                    if (bxGame.inputManager.IsNewKeyPress(Keys.D2, null, out playerIndex))
                    {
                        selectedBike = 1;
                        Randomize(1);
                    }
                    if (bxGame.inputManager.IsNewKeyPress(Keys.D3, null, out playerIndex))
                    {
                        selectedBike = 2;
                        Randomize(2);
                    }

                    if (bikes[selectedBike].driving)
                    {
                        // Only new presses count, for player one, so holding a direction turns
                        // once; left and right are separate ifs, so both can fire in one frame.
                        if (bxGame.inputManager.IsNewButtonPress(Buttons.LeftShoulder, PlayerIndex.One, out playerIndex)
                            || bxGame.inputManager.IsNewKeyPress(Keys.Left, PlayerIndex.One, out playerIndex)
                             || bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft, PlayerIndex.One, out playerIndex)
                             || bxGame.inputManager.IsNewButtonPress(Buttons.RightThumbstickLeft, PlayerIndex.One, out playerIndex)
                             || bxGame.inputManager.IsNewButtonPress(Buttons.DPadLeft, PlayerIndex.One, out playerIndex)
                            )
                        {
                            bikes[selectedBike].Turn(MathHelper.PiOver2);
                        }
                        if (bxGame.inputManager.IsNewButtonPress(Buttons.RightShoulder, PlayerIndex.One, out playerIndex)
                            || bxGame.inputManager.IsNewKeyPress(Keys.Right, PlayerIndex.One, out playerIndex)
                            || bxGame.inputManager.IsNewButtonPress(Buttons.LeftThumbstickRight, PlayerIndex.One, out playerIndex)
                            || bxGame.inputManager.IsNewButtonPress(Buttons.RightThumbstickRight, PlayerIndex.One, out playerIndex)
                            || bxGame.inputManager.IsNewButtonPress(Buttons.DPadRight, PlayerIndex.One, out playerIndex)
                            )
                        {
                            bikes[selectedBike].Turn(-MathHelper.PiOver2);
                        }
                    }

                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        bxGame.core.Exit();
                    }

                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        bxGame.core.Exit();
                    }

                    break;
                case 5:
                    #region Skip Victory

                    // The full unit area (0, 0, 1, 1) restarts on a new random maze; Randomize
                    // calls Activate, which sets IsActive back to true.
                    if (bxGame.inputManager.IsPressed(0, 0, 1, 1))
                    {
                        this.IsActive = false;
                        Randomize();
                    }

                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        this.IsActive = false;
                        bxGame.core.Exit();
                    }

                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        bxGame.core.Exit();
                    }

                    if (bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex)
                        || bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex)
                        || bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex)
                        || bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex)
                        || bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        // Confirm keys stop the bike and start a new random maze, returning to the
                        // intro in state 1 through Randomize.
                        bikes[selectedBike].Stop();
                        Randomize();
                    }

                #endregion
                    break;
                case 6:
                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        bxGame.core.Exit();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// States 1, 2 and 5 share one pipeline: start, scene, ground, particles, sprite overlays,
        /// end, post-process and present; states 3, 4 and any other draw nothing.
        /// </summary>
        public override void Draw()
        {

            switch (state)
            {
                case 1:
                    #region Draw Countdown

                    bxGame.renderManager.Start();

                    bxGame.renderManager.RenderScene(sceneID, camera);
                    
                        level1.RenderGround(ref camera);

                        bxGame.renderManager.RenderParticles(camera);

                    // NonPremultiplied because the overlay colours carry a separate alpha f rather
                    // than premultiplied channels, so the fade blends as built.
                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    float f;

                    // Between fTimer 8000 and 9000, f rises from 0 to 1 and drives both the alpha
                    // and the scale of a zero time readout, e.g. f = 0.25 at 8250; from 9000 on it
                    // holds at full size.
                    if (fTimer > 8000)
                    {
                        if (fTimer < 9000)
                            f = (float)(fTimer - 8000) / 1000;
                        else
                            f = 1;

                        Color color = new Color(0, 0, 0, f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos + Vector2.One + Vector2.One, color, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1 * f, SpriteEffects.None, 0);

                        Color darkerColor = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);
                        darkerColor.A = (byte)(f * 255);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos, darkerColor, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1 * f, SpriteEffects.None, 0);
                    }

                    if (fTimer > 10000 && fTimer < 11000)
                    {
                        // Each digit shows in the window where Update's countdown jump lands; f
                        // falls from 1 to 0 across it, shrinking the digit from five times size to
                        // nothing, e.g. scale 2.5 at fTimer 10500.
                        f = 1 - (float)(fTimer - 10000) / 1000;

                        Color darkerColor = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "3", v2MessagePos, darkerColor, 0, sfMicrogamma44.MeasureString("3") / 2, 5 * f, SpriteEffects.None, 0);
                    }
                    else if (fTimer > 12000 && fTimer < 13000)
                    {
                        f = 1 - (float)(fTimer - 12000) / 1000;

                        Color darkerColor = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "2", v2MessagePos, darkerColor, 0, sfMicrogamma44.MeasureString("2") / 2, 5 * f, SpriteEffects.None, 0);
                    }
                    else if (fTimer > 14000 && fTimer < 15000)
                    {
                        f = 1 - (float)(fTimer - 14000) / 1000;

                        Color darkerColor = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "1", v2MessagePos, darkerColor, 0, sfMicrogamma44.MeasureString("1") / 2, 5 * f, SpriteEffects.None, 0);
                    }

                    bxGame.spriteBatch.End();
                    
                    RenderLogos();
                    bxGame.renderManager.End();

                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();

                    #endregion
                    break;
                case 2:
                    #region Draw Time

                    bxGame.renderManager.Start();
                    bxGame.renderManager.RenderScene(sceneID, camera);
                    level1.RenderGround(ref camera);

                    bxGame.renderManager.RenderParticles(camera);

                    RenderTime();

                    RenderLogos();

                    bxGame.renderManager.End();

                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();

                    #endregion
                    break;
                case 3:

                    break;
                case 4:

                    break;
                case 5:
                    #region Draw Victory

                    bxGame.renderManager.Start();
                    bxGame.renderManager.RenderScene(sceneID, camera);
                    level1.RenderGround(ref camera);
                   
                    bxGame.renderManager.RenderParticles(camera);
               
                    
                    // The four lines are drawn twice, black shadows offset two pixels first and
                    // then the bike colour at 0.8 brightness, spaced 40 pixels apart below
                    // v2MessagePos.
                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    float s = 1;

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("Congratulations,") / 2, s, SpriteEffects.None, 0f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 40 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("you completed this maze in") / 2, s, SpriteEffects.None, 0f);
                        // Centred on a fixed template string so the origin stays put as the digits
                        // change; time and time2 come from the last RenderTime call, and since the
                        // clocks are frozen in this state they stay current.
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, time2 + " (" + time + " total)", v2MessagePos + Vector2.UnitY * 80 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("00:00:000 (00:00:000 total)") / 2, s, SpriteEffects.None, 0f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to exit", v2MessagePos + Vector2.UnitY * 120 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("Press A or Enter to exit") / 2, s, SpriteEffects.None, 0f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("Congratulations,") / 2, s, SpriteEffects.None, 0f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 40, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("you completed this maze in") / 2, s, SpriteEffects.None, 0f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, time2 + " (" + time + " total)", v2MessagePos + Vector2.UnitY * 80, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("00:00:000 (00:00:000 total)") / 2, s, SpriteEffects.None, 0f);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to exit", v2MessagePos + Vector2.UnitY * 120, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("Press A or Enter to exit") / 2, s, SpriteEffects.None, 0f);
                    
                    bxGame.spriteBatch.End();

                    RenderTime();

                    RenderLogos();

                    bxGame.renderManager.End();

                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();

                    #endregion
                    break;
                
                default:
                    break;
            }

            
        }

        /// <summary>
        /// Calls Collided3 on the current bike after stopping it, then picks a colour with Next(7),
        /// a maze set with Next(3) and a level number with Next(11) + 1, returns to the intro
        /// through Reset2 and activates the screen.
        /// </summary>
        public void Randomize()
        {
            bikes[selectedBike].driving = false;
            bikes[selectedBike].Collided3();

            selectedBike = 1;
            selectedBikeColor = (int)(bxGame.random.Next(7));
            LoadLevel(gameMode.Maze, (int)(bxGame.random.Next(3)), (int)(bxGame.random.Next(11)+1));
            Reset2();
            Activate();
        }

        /// <summary>
        /// Same as Randomize() except that the caller's difficulty is the maze set, so it has to be
        /// 0, 1 or 2 for LoadLevel to load anything.
        /// </summary>
        public void Randomize(int difficulty)
        {
            bikes[selectedBike].driving = false;
            bikes[selectedBike].Collided3();

            selectedBike = 1;
            selectedBikeColor = (int)(bxGame.random.Next(7));
            LoadLevel(gameMode.Maze, difficulty, (int)(bxGame.random.Next(11) + 1));
            Reset2();
            Activate();
        }

        /// <summary>
        /// Formats ms into time and ms2 into time2 as mm:ss:mmm with zero padding, e.g. 83456 gives
        /// 01:23:456; past 99 minutes the minutes simply take more digits. The attempt time is
        /// drawn large at v2TimePos and the total smaller, 40 pixels below. These strings are
        /// refreshed only here, so the victory text relies on this method having run.
        /// </summary>
        public void RenderTime()
        {
            #region Time 1
                int min = (int)(ms / 1000 / 60);
                if (min < 10)
                    time = "0" + min.ToString() + ":";
                else
                    time = min.ToString() + ":";

                int sec = (int)(ms / 1000 % 60);
                if (sec < 10)
                    time += "0" + sec.ToString() + ":";
                else
                    time += sec.ToString() + ":";

                int mil = (int)(ms % 1000);
                if (mil < 10)
                    time += "00" + mil.ToString();
                else if (mil < 100)
                    time += "0" + mil.ToString();
                else
                    time += mil.ToString();
            #endregion

            #region Time 2
                int min2 = (int)(ms2 / 1000 / 60);
                if (min2 < 10)
                    time2 = "0" + min2.ToString() + ":";
                else
                    time2 = min2.ToString() + ":";

                int sec2 = (int)(ms2 / 1000 % 60);
                if (sec2 < 10)
                    time2 += "0" + sec2.ToString() + ":";
                else
                    time2 += sec2.ToString() + ":";

                int mil2 = (int)(ms2 % 1000);
                if (mil2 < 10)
                    time2 += "00" + mil2.ToString();
                else if (mil2 < 100)
                    time2 += "0" + mil2.ToString();
                else
                    time2 += mil2.ToString();
            #endregion
                    
                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                    // Each time's black shadow sits two pixels right of and below its coloured
                    // text.
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time2, v2TimePos + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString(time2)/2, 1f, SpriteEffects.None, 0f);
                    Color darkerColor = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time2, v2TimePos, darkerColor, 0, sfMicrogamma44.MeasureString(time2) / 2, 1f, SpriteEffects.None, 0f);

                    bxGame.spriteBatch.DrawString(sfMicrogamma28, time, v2TimePos + Vector2.UnitY * 40 + Vector2.One * 2, Color.Black, 0, sfMicrogamma28.MeasureString(time) / 2, 1f, SpriteEffects.None, 0f);
                    bxGame.spriteBatch.DrawString(sfMicrogamma28, time, v2TimePos + Vector2.UnitY * 40, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f), 0, sfMicrogamma28.MeasureString(time) / 2, 1f, SpriteEffects.None, 0f);

                    bxGame.spriteBatch.End();
        }

        public void RenderLogos()
        {
          
        }
    }
}
