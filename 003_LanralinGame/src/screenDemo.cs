/*
 * Runs a demo maze for one player bike, with six AI bikes sharing the scene. Initialize creates
 * the scene, its seven hidden bikes, the voice clips, the camera and the HUD positions.
 * LoadContent then adds the level to that scene, LoadLevel places the AI bikes, and Reset2 starts
 * a run. A single state value drives Update, Input and Draw together: state 1 is a camera fly-in
 * and countdown timed by fTimer, state 2 is the timed run with collision and exit checks, and
 * state 5 shows the finishing time. Reset puts the player back at the start after a crash without
 * leaving state 2.
 */
using System;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using ProjectMercury;
using ProjectMercury.Emitters;

using Lanralin.Engine;

namespace Lanralin.Game
{
	class screenDemo : bxScreen
	{
		/// <summary>
		/// Folder name spliced into every voice clip path loaded in Initialize.
		/// </summary>
		string voice = "Male";

		/// <summary>
		/// Handle returned by sceneManager.Add; the bikes and the level are registered in this
		/// scene, so Update and Draw pass it back to the scene and render managers.
		/// </summary>
		int sceneID;

		bxFPSCamera camera;

		/// <summary>
		/// Elapsed run time that Draw formats as minutes, seconds and milliseconds; Reset2 zeroes
		/// it and only state 2 advances it.
		/// </summary>
		float ms;
		/// <summary>
		/// Formatted run time, rebuilt on every Draw in states 2 and 5.
		/// </summary>
		string time;

		/// <summary>
		/// Index into bikes of the player's bike; every per-frame method reads bikes[selectedBike].
		/// </summary>
		public int selectedBike;
		/// <summary>
		/// Colour index for the player's bike; Reset2 derives the AI colours from it by stepping
		/// modulo 8.
		/// </summary>
		public int selectedBikeColor;

		/// <summary>
		/// Seven bikes, created once in Initialize and reused by every run.
		/// </summary>
		bxBike[] bikes;

		bxLevel level1;

		SpriteFont sfMicrogamma44;

		SoundEffect[] sfxReset;
		SoundEffect[] sfxComplete;
		SoundEffect sfxCountdown3, sfxCountdown2, sfxCountdown1, sfxCountdownGo;
		SoundEffect sfxReachTheExit;

		public override void Initialize()
		{
			isActive = false; //!important
			stopDraw = true;
			stopUpdate = true;
			stopInput = true;

			// The scene must exist before the bikes here and the level in LoadContent are added to
			// it, so Initialize has to run before LoadContent.
			sceneID = bxGame.sceneManager.Add();

			((bxPostProcessBloom)bxGame.renderManager.postProcessing[0]).Settings = bxPostProcessBloomSettings.PresetSettings[6];

			// All bikes start hidden and not driving; Reset2 makes them visible, and the countdown
			// sets them driving.
			bikes = new bxBike[7];
			for (int i = 0; i < 7; i++)
			{
				bikes[i] = (bxBike)bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(2, 0));
				bikes[i].bTrailEnabled = true;
				bikes[i].driving = false;
				bikes[i].visible = false;
			}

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

			// Opening camera with a 90 degree field of view; Reset and Reset2 replace it with a 70
			// degree one.
			camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 90f, 0, 0);
			camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

			// Integer division sets the timer at 3/20 of the screen height and the messages at
			// 6/20; at 720 pixels that gives 720/20=36, so 108 and 216.
			v2TimePos = new Vector2(bxGame.device.PresentationParameters.BackBufferWidth/2, bxGame.device.PresentationParameters.BackBufferHeight/20*3);
			v2MessagePos = new Vector2(bxGame.device.PresentationParameters.BackBufferWidth / 2, bxGame.device.PresentationParameters.BackBufferHeight / 20 * 6);
		}

		/// <summary>
		/// Starts a run: enters state 1, zeroes the clock, colours all bikes, resets the level and
		/// leaves the player's bike stopped at start position 0 until the countdown ends.
		/// </summary>
		public void Reset2()
		{
			level1.startScale = 0;
			SwitchState(1);

			ms = 0;

			// The truncated offset is 0 to 3 for a random value below 1, so the level colour lands
			// 2 to 5 steps past the player's colour; with colour 6 and offset 3, (6+3+2)%8 = 3.
			int playerColorPos = (selectedBikeColor + (int)(bxGame.random.NextFloat() * 3.9f) + 2) % 8;
			int c = selectedBikeColor;

			for (int i = 0; i < 7; i++)
			{
				// AI colours step on from the player's colour, skipping the level colour; with
				// player colour 0, level colour 3 and selectedBike 0 the AI bikes get 1, 2, 4, 5,
				// 6 and 7.
				if (i != selectedBike) c = (c + 1) % 8;
				if (c == playerColorPos) c = (c+1) % 8;

				if (i == selectedBike)
				{
					bikes[i].Reset(selectedBikeColor);
					bikes[i].ai = false;
					bikes[i].visible = true;
				}
				else
				{
					bikes[i].Reset(c);
					bikes[i].visible = true;
					bikes[i].bTrailEnabled = true;
					bikes[i].ai = true;
				}
			}
			

			// The level receives the colour slot that the loop above kept away from the AI bikes.
			level1.Reset(playerColorPos);

			int pos = 0;

			bikes[selectedBike].Position = level1.startPositions[pos].Position;
			bikes[selectedBike].Rotation = level1.startPositions[pos].Rotation;


			bikes[selectedBike].driving = true;

			((bxPostProcessBloom)bxGame.renderManager.postProcessing[0]).Settings = bxPostProcessBloomSettings.PresetSettings[6];

			camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 70f, 0, 0);
			camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

			// The run begins with the player stopped; state 1 sets every bike driving when the
			// countdown reaches Go.
			bikes[selectedBike].driving = false;
			bikes[selectedBike].Stop();
		}

		/// <summary>
		/// Restarts the player after a crash during state 2; neither state nor ms is touched, so
		/// the clock keeps running.
		/// </summary>
		public void Reset()
		{
			// Each channel's range has equal minimum and maximum, so the exit spiral particles are
			// released in exactly the player's colour.
			ColourRange cr = new ProjectMercury.ColourRange();
			cr.Red = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.R, bikes[selectedBike].hsbColor.Color.R);
			cr.Green = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.G, bikes[selectedBike].hsbColor.Color.G);
			cr.Blue = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.B, bikes[selectedBike].hsbColor.Color.B);
			for (int i = 0; i < level1.peSpiralExit.Emitters.Count; i++) level1.peSpiralExit.Emitters[i].ReleaseColour = cr;
			for (int i = 0; i < level1.peSpiral2.Emitters.Count; i++) level1.peSpiral2.Emitters[i].ReleaseColour = cr;

			bikes[selectedBike].Reset(selectedBikeColor);
			level1.SetGroundHue(positronBike.Colors[selectedBikeColor]);

			int playerColorPos = (selectedBikeColor + (int)(bxGame.random.NextFloat()*3.9f) + 2) % 7;

			int pos = 0;

			bikes[selectedBike].Position = level1.startPositions[pos].Position;
			bikes[selectedBike].Rotation = level1.startPositions[pos].Rotation;


			bikes[selectedBike].driving = true;

			((bxPostProcessBloom)bxGame.renderManager.postProcessing[0]).Settings = bxPostProcessBloomSettings.PresetSettings[6];
			
			camera = new bxFPSCamera(this, viewport.AspectRatio, new Vector3(0, 1, 0), 70f, 0, 0);
			camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));
		}

		/// <summary>
		/// Must run after Initialize, because the level is added to the scene created there.
		/// </summary>
		public override void LoadContent()
		{
			sfMicrogamma44 = bxGame.content.Load<SpriteFont>(@"fonts\microgammad_44");

			level1 = (bxLevel)bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxLevel());
		}

		public void Activate()
		{
			isActive = true;
		}

		/// <summary>
		/// The demo level path and tuning numbers are fixed here. Bikes 1 to 6 take the first six
		/// aiPositions, so the level must supply at least six. All bikes stay hidden until Reset2
		/// shows them.
		/// </summary>
		public void LoadLevel(gameMode mode, int set, int level)
		{
			for (int i = 0; i < bikes.Length; i++) bikes[i].visible = false;

			level1.LoadLevel(@"levels\demo\1", 150f, 15f, 40f, 300, 600, 200, 250);

			for (int i = 0; i < 6; i++)
			{
				bikes[i+1].Position = level1.aiPositions[i].Position;
				bikes[i+1].Rotation = level1.aiPositions[i].Rotation;
			}
		}

		public override void UnloadContent()
		{

		}

		/// <summary>
		/// SoundEffect.Play arguments are volume, pitch and pan: quarter volume, unshifted,
		/// centred.
		/// </summary>
		private void PlaySFX(SoundEffect se)
		{
			se.Play(0.25f, 0, 0);
		}

		public override void Update()
		{
			base.Update();

			// The scene, and so every bike in it, updates each frame whatever the state.
			bxGame.sceneManager.scenes[sceneID].Update();

			switch (state)
			{
				case 1:
					{
						level1.Update();

						// Trace of the fly-in: at fTimer 0 the sine term is -1 and scale is 0; at
						// 8000 the angle is about 3.1416, the sine term is 1 and scale is 1, so
						// the camera ends on the bike's own view.
						float rate = 0.5f * 0.00078539816f;
						float scale = (float)(Math.Sin(rate * fTimer - (Math.PI / 2)) + 1) / 2;

						// The cosine term rises from 0 at fTimer 0 to 1 at 4000 and falls back to
						// 0 at 8000, so the orbit point climbs from 50 to 550 units above the exit
						// and comes back down.
						Vector3 v3RotationPos = level1.exitPosition + Vector3.Up * (50 + (500 * (float)Math.Cos(rate * fTimer - (Math.PI / 2))));
						Vector3 v3EndPos;

						// For two seconds the camera looks at the exit, then its target slides to
						// the bike over 6000 ms; at fTimer 5000 it is halfway.
						if (fTimer < 2000) v3EndPos = level1.exitPosition;
						else v3EndPos = Vector3.Lerp(level1.exitPosition, bikes[selectedBike].Position, (fTimer - 2000f) / 6000);

						// The bike-to-orbit vector is turned 90 degrees about the vertical axis,
						// then normalised, giving a sideways push of 1.5 grid cells.
						Vector3 v3Tweak = Vector3.Transform(v3RotationPos - bikes[selectedBike].Position, Matrix.CreateRotationY((float)Math.PI / 2));
						v3Tweak.Normalize();
						v3RotationPos = v3RotationPos + (v3Tweak * level1.gridSize * 1.5f);

						// This is the bike's own view; until fTimer 8000 the branch below
						// overrides it with the interpolated fly-in.
						camera.Position = bikes[selectedBike].cameraPosition;
						camera.LookAt(bikes[selectedBike].cameraPoint);

						if(firstFrame) PlaySFX(sfxReachTheExit);

						if (fTimer < 8000)
						{
							camera.Position = Vector3.Lerp(v3RotationPos, bikes[selectedBike].cameraPosition, scale);
							camera.LookAt(Vector3.Lerp(v3EndPos, bikes[selectedBike].cameraPoint, scale));

							// v1 and v2 use iPathStart while v1_ and v2_ use 1. At fTimer 0
							// brightness and saturation equal the values for path 1, and at 8000
							// they have moved linearly to the values for iPathStart.
							float v1 = ((level1.fMaxB / level1.iPathMax) * (level1.iPathMax - level1.iPathStart)) + level1.fMinB;

							float v2 = ((level1.fMaxS / level1.iPathMax) * (level1.iPathMax - level1.iPathStart)) + level1.fMinS;

							float v1_ = ((level1.fMaxB / level1.iPathMax) * (level1.iPathMax - 1)) + level1.fMinB;
							float v2_ = ((level1.fMaxS / level1.iPathMax) * (level1.iPathMax - 1)) + level1.fMinS;

							level1.hsbColor.B = v1 + ((v1_ - v1) / (8000 - 0) * (8000 - fTimer));
							level1.hsbColor.S = v2 + ((v2_ - v2) / (8000 - 0) * (8000 - fTimer));
							level1.hsbGrid.B = v1 + ((v1_ - v1) / (8000 - 0) * (8000 - fTimer));
						}
						else if (fTimer > 9000 && fTimer < 10000)
						{
							PlaySFX(sfxCountdown3);
							// Jumping 1000 ms moves fTimer out of this window, so the clip plays
							// once. It also lands fTimer in the 10000 to 11000 window where Draw
							// shows the shrinking 3. The same pattern applies to 2 and 1.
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

							SwitchState(2);
							bikes[selectedBike].driving = true;

							for (int i = 0; i < bikes.Length; i++) bikes[i].driving = true;
						}
						break;
					}
				case 2:
					{
						level1.Update();

						// A crash is resolved here once the bike's collisionScale has dropped
						// below its collisionScaleRate after a collision.
						if (bikes[selectedBike].collided && bikes[selectedBike].collisionScale < bikes[selectedBike].collisionScaleRate)
							Reset();

						// Draw divides ms by 1000 for seconds, so deltaTime is summed as
						// milliseconds.
						ms += bxGame.deltaTime;

						if (bikes[selectedBike].driving == true)
						{
							CheckCollisions();
						}

						// The run ends when the bike is within half a grid cell of the exit; with
						// gridSize 10, that is under 5 units.
						if ((level1.exitPosition - bikes[selectedBike].Position).Length() < level1.gridSize / 2)
						{
							bikes[selectedBike].Stop();
							SwitchState(5);
						}


						camera.Position = bikes[selectedBike].cameraPosition;
						camera.LookAt(bikes[selectedBike].cameraPoint);

						level1.UpdatePosition(bikes[selectedBike].Position);
						break;
					}
				// After finishing, only the camera follows the bike; the level is not updated.
				case 5:
					{
						camera.Position = bikes[selectedBike].cameraPosition;
						camera.LookAt(bikes[selectedBike].cameraPoint);
						
						break;
					}
			}
		}
	
		/// <summary>
		/// Tests the player's bike against its own trail, then bikes 1 to 6, then the walls,
		/// stopping at the first hit. Trail hits call Collided, wall hits call Collided2, and every
		/// hit stops driving and plays a random reset clip.
		/// </summary>
		private void CheckCollisions()
		{
			// p and q are the opposite corners of the bike, 13.59 units ahead and left and 13.59
			// behind and right; the diagonal between them is tested in the XZ plane.
			Vector3 p = bikes[selectedBike].Position + bikes[selectedBike].Forward * 13.59f + bikes[selectedBike].Left * 2.75f;
			Vector3 q = bikes[selectedBike].Position + bikes[selectedBike].Forward * -13.59f + bikes[selectedBike].Left * -2.75f;

			bool bCollided;

			// The player's own trail check passes 3 where the other bikes pass 0.
			bCollided = bikes[selectedBike].CheckCollision(new Vector2(p.X, p.Z), new Vector2(q.X, q.Z), 3);

			if (bCollided)
			{
				bikes[selectedBike].driving = false;
				bikes[selectedBike].Collided();

				// A random value below 1, scaled by 5 and truncated, picks one of the five reset
				// clips.
				int x = (int)(bxGame.random.NextFloat() * 5);
				PlaySFX(sfxReset[x]);

				return;
			}

			for (int i = 1; i < 7; i++)
			{
				bCollided = bikes[i].CheckCollision(new Vector2(p.X, p.Z), new Vector2(q.X, q.Z), 0);

				if (bCollided)
				{
					bikes[selectedBike].driving = false;
					bikes[selectedBike].Collided();

					int x = (int)(bxGame.random.NextFloat() * 5);
					PlaySFX(sfxReset[x]);

					return;
				}
			}

			//check wall
			bCollided = level1.CheckCollision(new Vector2(p.X, p.Z), new Vector2(q.X, q.Z));

			if (bCollided)
			{
				bikes[selectedBike].driving = false;
				bikes[selectedBike].Collided2();

				int x = (int)(bxGame.random.NextFloat() * 5);
				PlaySFX(sfxReset[x]);
			}
		}

		public override void Input()
		{
			switch (state)
			{
				case 2:
					{
						if (bikes[selectedBike].driving)
						{
							// Both IsPressed calls differ only in their first and third arguments,
							// 0 to 0.5 versus 0.5 to 1, and the else makes the first match win, so
							// these two give at most one turn per frame.
							if (bxGame.inputManager.IsPressed(0.0f, 0.0f, 0.5f, 1.0f))
							{
								bikes[selectedBike].Turn((float)Math.PI / 2);
							}
							else if (bxGame.inputManager.IsPressed(0.5f, 0.0f, 1f, 1f))
							{
								bikes[selectedBike].Turn(-(float)Math.PI / 2);
							}
						}

						//Back
						if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
						{
							// Leaving deactivates this screen and puts the HudDemo screen into its
							// state 1.
							IsActive = false;

							bikes[selectedBike].Stop();
							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}

						//C, Y
						if (bxGame.inputManager.IsNewKeyPress(Keys.C, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.Y, null, out playerIndex))
						{
							bikes[selectedBike].NextCamera();
						}
						
						if (bikes[selectedBike].driving)
						{
							// Shoulder buttons and arrow keys count only on a new press, so each
							// press turns once.
							if (bxGame.inputManager.IsNewButtonPress(Buttons.LeftShoulder, PlayerIndex.One, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Left, PlayerIndex.One, out playerIndex))
							{
								bikes[selectedBike].Turn((float)Math.PI / 2);
							}

							if (bxGame.inputManager.IsNewButtonPress(Buttons.RightShoulder, PlayerIndex.One, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Right, PlayerIndex.One, out playerIndex))
							{
								bikes[selectedBike].Turn(-(float)Math.PI / 2);
							}
						}
						if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
						{
							IsActive = false;

							bikes[selectedBike].Stop();
							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}

						if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
						{
							IsActive = false;

							bikes[selectedBike].Stop();
							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}

						break;
					}
				case 6:
					{
						if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
						{
							bxGame.core.Exit();
						}

						break;
					}
				case 5:
					{
						// On the finish screen, any press inside the full 0 to 1 area returns to
						// the menu; the bike was already stopped at the exit.
						if (bxGame.inputManager.IsPressed(0.0f, 0.0f, 1.0f, 1.0f))
						{

							IsActive = false;

							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}
						if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
						{
							IsActive = false;

							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}

						if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
						{
							// Escape on the finish screen quits the whole game rather than
							// returning to the menu.
							bxGame.core.Exit();
						}

						if (bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
						{
							IsActive = false;

							bikes[selectedBike].Stop();
							bxGame.screenManager.screens[(int)bxScreenManager.ScreenIndex.HudDemo].SwitchState(1);
						}
						break;
					}
			}
		}

		Vector2 v2TimePos;
		Vector2 v2MessagePos;

		Texture2D telberelLogo;

		public override void Draw()
		{
			// The sky is updated and cleared every frame; states other than 1, 2 and 5 draw
			// nothing on top.
			Positron.UpdateSky();
			bxGame.device.Clear(Positron.SkyColour);

			switch (state)
			{
				case 1:
					bxGame.renderManager.Start();
						bxGame.renderManager.RenderScene(sceneID, camera);
						level1.RenderGround(ref camera);
						bxGame.renderManager.RenderParticles(camera);

						bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

						// From 8000 to 9000 ms the blank timer fades in; x drives both alpha and
						// scale, so at 8500 it is half size and half transparent.
						if (fTimer > 8000)
						{
							float x;
							if (fTimer < 9000) x = (fTimer - 8000) / 1000;
							else x = 1f;

							Color cc = new Color(0f, 0f, 0f, x);
							// A black copy offset 2 pixels is drawn first, so the coloured text at
							// 60% of the bike colour lies on top as if shadowed.
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos + Vector2.One + Vector2.One, cc, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1f * x, SpriteEffects.None, 0);
							cc = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f);
							cc.A = (byte)(x * 0xff);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos, cc, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1f * x, SpriteEffects.None, 0);
						}
						if (fTimer > 10000 && fTimer < 11000)
						{
							// Each countdown digit starts at 5 times size and shrinks to nothing
							// over its second; at fTimer 10250, x is 0.75 and the scale 3.75.
							float x = 1f - (fTimer - 10000) / 1000;

							bxGame.spriteBatch.DrawString(sfMicrogamma44, "3", v2MessagePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f), 0, sfMicrogamma44.MeasureString("3") / 2, 5f * x, SpriteEffects.None, 0);
						}
						else if (fTimer > 12000 && fTimer < 13000)
						{
							float x = 1f - (fTimer - 12000) / 1000;

							bxGame.spriteBatch.DrawString(sfMicrogamma44, "2", v2MessagePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f), 0, sfMicrogamma44.MeasureString("2") / 2, 5f * x, SpriteEffects.None, 0);
						}
						else if (fTimer > 14000 && fTimer < 15000)
						{
							float x = 1f - (fTimer - 14000) / 1000;

							bxGame.spriteBatch.DrawString(sfMicrogamma44, "1", v2MessagePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f), 0, sfMicrogamma44.MeasureString("1") / 2, 5f * x, SpriteEffects.None, 0);
						}

						bxGame.spriteBatch.End();
					bxGame.renderManager.End();

					bxGame.renderManager.PostProcess();
					bxGame.renderManager.DrawToScreen();
					break;
				case 2:
					bxGame.renderManager.Start();
						bxGame.renderManager.RenderScene(sceneID, camera);
						level1.RenderGround(ref camera);
						bxGame.renderManager.RenderParticles(camera);

						// Trace: ms 75432 gives minutes 1, seconds 15 and milli 432, so the text
						// reads 01:15:432.
						int minutes = (int)(ms / 1000 / 60);
						if (minutes < 10) time = @"0" + minutes.ToString() + ":";
						else time = minutes.ToString() + ":";

						int seconds = (int)(ms / 1000 % 60);
						if (seconds < 10) time = time + @"0" + seconds.ToString() + ":";
						else time = time + seconds.ToString() + ":";	

						int milli = (int)ms % 1000;
						if (milli < 10) time = time + @"00" + milli.ToString();
						else if (milli < 100) time = time + @"0" + milli.ToString();
						else time = time + milli.ToString();

						bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
						// The origin is measured on 00:00:000 rather than on the live text, so the
						// centre stays put as the digits change.
						bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2TimePos + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1f, SpriteEffects.None, 0);
						bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2TimePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.6f), 0, sfMicrogamma44.MeasureString("00:00:000") / 2, 1f, SpriteEffects.None, 0);
						bxGame.spriteBatch.End();
					bxGame.renderManager.End();

					bxGame.renderManager.PostProcess();
					bxGame.renderManager.DrawToScreen();
					break;
				case 5:
					bxGame.renderManager.Start();
						bxGame.renderManager.RenderScene(sceneID, camera);

						level1.RenderGround(ref camera);
						bxGame.renderManager.RenderParticles(camera);

						// minutes and seconds are the locals declared in the case 2 section; the
						// whole switch block is one scope, so they are simply reassigned here.
						minutes = (int)(ms / 1000 / 60);
						if (minutes < 10) time = @"0" + minutes.ToString() + ":";
						else time = minutes.ToString() + ":";

						seconds = (int)(ms / 1000 % 60);
						if (seconds < 10) time = time + @"0" + seconds.ToString() + ":";
						else time = time + seconds.ToString() + ":";

						// xx holds a whole number, so its ToString has no decimals; 5 pads to 005.
						float xx = (int)(ms % 1000);
						if (xx < 10) time = time + @"00" + xx.ToString();
						else if (xx < 100) time = time + @"0" + xx.ToString();
						else time = time + xx.ToString();


						bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
						// The loop below runs this many times, so the message is drawn once.
						int state = 1;

						float scale = 1;
						
						for (int i = 0; i < state; i++)
						{
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("Congratulations,") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 20 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("you completed this maze in") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2MessagePos + Vector2.UnitY * 40 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("00:00:000") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to return to menu", v2MessagePos + Vector2.UnitY * 70 + Vector2.One * 2, Color.Black, 0, sfMicrogamma44.MeasureString("Press A or Enter to return to menu") / 2, scale, SpriteEffects.None, 0);

							bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("Congratulations,") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 20, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("you completed this maze in") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2MessagePos + Vector2.UnitY * 40, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("00:00:000") / 2, scale, SpriteEffects.None, 0);
							bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to return to menu", v2MessagePos + Vector2.UnitY * 70, new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * 0.8f), 0, sfMicrogamma44.MeasureString("Press A or Enter to return to menu") / 2, scale, SpriteEffects.None, 0);
						}

						bxGame.spriteBatch.End();
					bxGame.renderManager.End();

					bxGame.renderManager.PostProcess();
					bxGame.renderManager.DrawToScreen();
					break;
			}
		}
	}
}
