/*
 * Polls keyboard, gamepad, mouse and touch once per Update call and answers edge, repeat and
 * hit-test queries against that snapshot. Update moves each current state into its Last slot
 * before reading new ones, so every new-press test compares two consecutive Update calls and must
 * run after Update in the same frame. Repeat queries share per-player dictionaries that remember
 * when a key or button last fired, timed against bxGame.totalTime as captured in Update. With a
 * null player, key repeats check only player One and the other queries try players One to Four in
 * turn; the menu helpers OR several of these.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;

namespace Lanralin.Engine
{
    public class bxInputManager
    {
        /// <summary>
        /// Size of every per-player array below; loop indices 0 to 3 are cast straight to
        /// PlayerIndex, so this must match that enum's four values.
        /// </summary>
        public const int MaxInputs = 4;
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// Latches true the first frame a pad reports connected; nothing here sets it back to
        /// false, so it records whether a pad was ever seen.
        /// </summary>
        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// Copy of bxGame.totalTime taken at the start of each Update; every repeat check in one
        /// frame compares against this same time.
        /// </summary>
        private double lastUpdateTime = 0;
        /// <summary>
        /// Per player, the lastUpdateTime at which each button last fired a repeat, or 0 after it
        /// was seen released.
        /// </summary>
        Dictionary<Buttons, double>[] GamePadRepeats;
        /// <summary>
        /// Per player, the same record for keyboard keys.
        /// </summary>
        Dictionary<Keys, double>[] KeyRepeats;

        public MouseState CurrentMouseState;
        public MouseState LastMouseState;
        public TouchCollection CurrentTouchCollection;
        public GestureSample Gesture;
        Point point;
        /// <summary>
        /// Scratch vector reused by IsPressed for the normalised touch position.
        /// </summary>
        Vector2 v2;

        public List<Rectangle> touchRectangles = new List<Rectangle>();

        public bxInputManager()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadRepeats = new Dictionary<Buttons, double>[MaxInputs];
            KeyRepeats = new Dictionary<Keys, double>[MaxInputs];

            for (int i = 0; i < MaxInputs; i++)
            {
                GamePadRepeats[i] = new Dictionary<Buttons, double>();
                KeyRepeats[i] = new Dictionary<Keys, double>();
            }

            GamePadWasConnected = new bool[MaxInputs];

            point = new Point();
            v2 = new Vector2();
        }

        public void Update()
        {
            lastUpdateTime = bxGame.totalTime;

            // Touch input
            CurrentTouchCollection = TouchPanel.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                // Last is copied before Current is overwritten; in the other order both would hold
                // the same state and every new-press test would fail.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }
            }

            // Mouse input
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();
        }

        /// <summary>
        /// Tests whether a press began this frame inside a rectangle given as fractions of the
        /// screen, edges included. Only the first touch is examined, and a touch in Pressed state
        /// decides the result alone, even when it misses, without looking at the mouse. Example: a
        /// touch at (400, 300) on an 800×600 back buffer becomes (0.5, 0.5), inside x=0.4, y=0.4,
        /// w=0.2, h=0.2 because 0.5 ≤ 0.6.
        /// </summary>
        public bool IsPressed(float x, float y, float w, float h)
        {
            if (CurrentTouchCollection.Count > 0 && CurrentTouchCollection[0].State == TouchLocationState.Pressed)
            {
                v2.X = CurrentTouchCollection[0].Position.X / bxGame.graphics.PreferredBackBufferWidth;
                v2.Y = CurrentTouchCollection[0].Position.Y / bxGame.graphics.PreferredBackBufferHeight;

                if (v2.X < x || v2.Y < y || v2.X > x + w || v2.Y > y + h)
                {
                    return false;
                }

                return true;
            }

            // The mouse is divided by the render manager's screen size, while touch uses the
            // preferred back buffer size.
            float mouseX = CurrentMouseState.X / (float)bxGame.renderManager.screenWidth;
            float mouseY = CurrentMouseState.Y / (float)bxGame.renderManager.screenHeight;

            // Fires only on the frame the left button goes from released to pressed, so holding it
            // returns false afterwards.
            if (CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released)
            {
                if (mouseX < x || mouseY < y || mouseX > x + w || mouseY > y + h)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true on the first frame the key is down, then again each time at least inTime
        /// has passed since the last true result. Example with inTime 200: down at time 1000 gives
        /// true and stores 1000, 1100 gives false, 1200 gives true and stores 1200. Releasing
        /// stores 0, so the next press fires at once whenever lastUpdateTime is at least inTime.
        /// </summary>
        public bool IsRepeatKeyPress(Keys key, double inTime, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = (PlayerIndex)controllingPlayer;
                int index = (int)playerIndex;

                if (CurrentKeyboardStates[index].IsKeyDown(key))
                {
                    if (KeyRepeats[index].ContainsKey(key))
                    {
                        if (KeyRepeats[index][key] + inTime <= lastUpdateTime)
                        {
                            KeyRepeats[index][key] = lastUpdateTime;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        KeyRepeats[index].Add(key, lastUpdateTime);
                        return true;
                    }
                }
                else
                {
                    if (KeyRepeats[index].ContainsKey(key))
                    {
                        KeyRepeats[index][key] = 0;
                    }
                    else
                    {
                        KeyRepeats[index].Add(key, 0);
                    }

                    return false;
                }
            }

            // A null player checks only player One, unlike the other queries, which try all four.
            return IsRepeatKeyPress(key, inTime, PlayerIndex.One, out playerIndex);
        }

        /// <summary>
        /// True only on the Update where the key went from up to down for that player.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = (PlayerIndex)controllingPlayer;
                int index = (int)playerIndex;

                return CurrentKeyboardStates[index].IsKeyDown(key) &&
                    LastKeyboardStates[index].IsKeyUp(key);
            }
            else
            {
                // The || chain stops at the first match, so playerIndex names that player; when
                // none match it is left as Four.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Same timing rules as IsRepeatKeyPress, kept in a separate per-player dictionary.
        /// </summary>
        public bool IsRepeatButtonPress(Buttons button, double inTime, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = (PlayerIndex)controllingPlayer;
                int index = (int)playerIndex;

                if (CurrentGamePadStates[index].IsButtonDown(button))
                {
                    if (GamePadRepeats[index].ContainsKey(button))
                    {
                        if (GamePadRepeats[index][button] + inTime <= lastUpdateTime)
                        {
                            GamePadRepeats[index][button] = lastUpdateTime;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        GamePadRepeats[index].Add(button, lastUpdateTime);
                        return true;
                    }
                }
                else
                {
                    if (GamePadRepeats[index].ContainsKey(button))
                    {
                        GamePadRepeats[index][button] = 0;
                    }
                    else
                    {
                        GamePadRepeats[index].Add(button, 0);
                    }
   
                    return false;
                }
            }

            // Stops at the first player that fires, leaving playerIndex as that player or Four;
            // each player checked along the way also has its stored time updated.
            return (IsRepeatButtonPress(button, inTime, PlayerIndex.One, out playerIndex) ||
                IsRepeatButtonPress(button, inTime, PlayerIndex.Two, out playerIndex) ||
                IsRepeatButtonPress(button, inTime, PlayerIndex.Three, out playerIndex) ||
                IsRepeatButtonPress(button, inTime, PlayerIndex.Four, out playerIndex));
        }

        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = (PlayerIndex)controllingPlayer;
                int index = (int)playerIndex;

                if (CurrentGamePadStates[index].IsButtonDown(button) == true)
                {
                    switch (button)
                    {
                        case Buttons.LeftThumbstickDown:
                        case Buttons.LeftThumbstickLeft:
                        case Buttons.LeftThumbstickRight:
                        case Buttons.LeftThumbstickUp:
                            // Stick directions count as new only when the whole stick's length
                            // crosses from below 0.33 to above it while the asked direction is
                            // down now. Example: length going from 0.2 to 0.5 while pointing up
                            // fires LeftThumbstickUp; swinging from up to left while staying above
                            // 0.33 fires nothing. A length of exactly 0.33 counts as neither below
                            // nor above.
                            if (CurrentGamePadStates[index].ThumbSticks.Left.Length() > 0.33f && LastGamePadStates[index].ThumbSticks.Left.Length() < 0.33f)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case Buttons.RightThumbstickDown:
                        case Buttons.RightThumbstickLeft:
                        case Buttons.RightThumbstickRight:
                        case Buttons.RightThumbstickUp:
                            if (CurrentGamePadStates[index].ThumbSticks.Right.Length() > 0.33f && LastGamePadStates[index].ThumbSticks.Right.Length() < 0.33f)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        default:
                            // Plain buttons are new when they were up on the previous Update.
                            return LastGamePadStates[index].IsButtonUp(button);
                    }
                }
                else
                {
                    return false;
                }
            }

            return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
        }

        /// <summary>
        /// playerIndex is set by the first call that matches, or by the last one tried when none
        /// do.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Shares Escape and Back with IsPauseGame, so one press can satisfy both in the same
        /// frame.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// The left stick counts only on the frame it first moves past the 0.33 threshold, not
        /// while held.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }
    }
}
