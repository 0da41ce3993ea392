/*
 * Implements a drop-down text console as a screen. Typed keys build a line, Enter parses it as a
 * command and a value, and results are appended to an output list that the open console draws. It
 * runs on the state counter inherited from bxScreen: states 1 and 3 are short delays, 2 waits
 * closed for the toggle, and 4 is open, taking text and drawing. While open it sets stopInput and
 * has bxGame.screenManager re-evaluate screens, so other screens stop getting input. Other code
 * logs to it through bxGame.console.Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lanralin.Engine
{
    /// <summary>
    /// In-game console screen
    /// </summary>
    public class bxConsole : bxScreen
    {
        #region Variables

        /// <summary>
        /// Every line ever written; the list only grows, and Draw shows at most its last 30
        /// entries.
        /// </summary>
        private List<string> output = new List<string>();
        private Rectangle rect;

        // textures
        private Texture2D txPixel;

        // sprite fonts
        private SpriteFont sfKhmerui9;

        /// <summary>
        /// Maps each accepted key to the text it appends. Only lowercase letters, digits, minus,
        /// '=' (from OemPlus) and space can be typed, with no Shift handling and no key that
        /// deletes.
        /// </summary>
        private Dictionary<Keys, string> keys;
        string currentLine;
        #endregion

        public override void Initialize()
        {
            // The fields are set directly, which triggers no screen-manager update.
            // bxGame.Initialize creates the console before the screen manager, so the property
            // setters could not be used here.
            isActive = true;
            stopDraw = false;
            stopUpdate = false;
            stopInput = false;

            // Create a dictionary of available keys
            keys = new Dictionary<Keys, string>();
            keys.Add(Keys.A, "a"); keys.Add(Keys.B, "b"); keys.Add(Keys.C, "c"); keys.Add(Keys.D, "d"); keys.Add(Keys.E, "e"); keys.Add(Keys.F, "f"); keys.Add(Keys.G, "g"); keys.Add(Keys.H, "h"); keys.Add(Keys.I, "i"); keys.Add(Keys.J, "j");
            keys.Add(Keys.K, "k"); keys.Add(Keys.L, "l"); keys.Add(Keys.M, "m"); keys.Add(Keys.N, "n"); keys.Add(Keys.O, "o"); keys.Add(Keys.P, "p"); keys.Add(Keys.Q, "q"); keys.Add(Keys.R, "r"); keys.Add(Keys.S, "s"); keys.Add(Keys.T, "t");
            keys.Add(Keys.U, "u"); keys.Add(Keys.V, "v"); keys.Add(Keys.W, "w"); keys.Add(Keys.X, "x"); keys.Add(Keys.Y, "y"); keys.Add(Keys.Z, "z");
            keys.Add(Keys.OemMinus, "-"); keys.Add(Keys.OemPlus, "="); keys.Add(Keys.Space, " ");
            keys.Add(Keys.D0, "0"); keys.Add(Keys.D1, "1"); keys.Add(Keys.D2,"2"); keys.Add(Keys.D3, "3"); keys.Add(Keys.D4, "4"); keys.Add(Keys.D5, "5"); keys.Add(Keys.D6, "6"); keys.Add(Keys.D7, "7"); keys.Add(Keys.D8, "8"); keys.Add(Keys.D9, "9");

            currentLine = "";

        }

        public override void LoadContent()
        {
            // Load Fonts
            sfKhmerui9 = bxGame.content.Load<SpriteFont>("fonts\\khmerui9");

            // load textures
            txPixel = bxGame.content.Load<Texture2D>("textures\\common\\pixel");
        }

        public override void Update()
        {
            // Runs the shared timer: the first call moves state 0 to 1 and zeroes fTimer, and
            // later calls add bxGame.deltaTime.
            base.Update();

            PlayerIndex playerIndex;

            switch (state)
            {
                #region Console opening

                case 1:
                    // The toggle is ignored until more than 100 timer units have passed since the
                    // last switch. A unit is a millisecond divided by bxGame.timeDilation.
                    if (fTimer > 100)
                    {
                        SwitchState(2);
                    }
                    break;

                case 2:
                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Tab, null, out playerIndex))
                    {
                        Write("Showing Console");
                        // Setting the field and then calling UpdateScreens by hand has the same
                        // effect as the StopInput property setter.
                        stopInput = true;
                        bxGame.screenManager.UpdateScreens();
                        SwitchState(3);
                    }
                    break;

                #endregion
                #region Console open

                case 3:
                    if (fTimer > 100)
                    {
                        SwitchState(4);
                    }
                    break;

                case 4:
                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Tab, null, out playerIndex))
                    {
                        Write("Hiding Console");
                        stopInput = false;
                        bxGame.screenManager.UpdateScreens();
                        SwitchState(1);
                    }

                    // The switch has already chosen this case, so typed keys are still read in the
                    // frame where the console was just hidden. Every newly pressed key in the
                    // table is appended, so two keys in one frame add two characters.
                    foreach (var item in keys)
                    {
                        if (bxGame.inputManager.IsNewKeyPress(item.Key, null, out playerIndex))
                        {
                            currentLine += item.Value;

                        }
                    }

                    if (bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                    {
                        ApplyCommand();
                    }
                    break;

                #endregion
                default:
                    break;
            }

        }

        /// <summary>
        /// Parses currentLine as a command word and a value word, applies it, writes a result line
        /// and always clears the input. Example: 'bloom 2' gives command 'bloom' and value '2',
        /// which selects preset 2 if that index exists. Words after the second are ignored. A line
        /// with no space, including an empty one, gets the no-value error.
        /// </summary>
        private void ApplyCommand()
        {
            // break string into command and variable
            string line = currentLine.Trim(); // remove whitespace from start and end
            if (line.Contains(' '))
            {
                // RemoveEmptyEntries drops the blanks left by doubled spaces. The line is trimmed
                // and still contains a space, so there are always at least two words.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string command = words[0].Trim();
                string variable = words[1].Trim();

                int value = 0;

                switch (command)
                {
                    case "bloom":
                        // The value is an index into the bloom presets.
                        if (!int.TryParse(variable, out value) || value < 0 || value >= bxPostProcessBloomSettings.PresetSettings.Length)
                        {
                            bxGame.console.Write(line + " : Error, value not recognised");
                            break;
                        }
                        // The bloom effect is taken from the render manager's first
                        // post-processing slot.
                        bxPostProcessBloom bloom = bxGame.renderManager.postProcessing[0] as bxPostProcessBloom;
                        bloom.Settings = bxPostProcessBloomSettings.PresetSettings[value];
                        bxGame.console.Write(line + " : Setting bloom to " + variable);
                        break;

                    case "buffer":
                        if (!int.TryParse(variable, out value))
                        {
                            bxGame.console.Write(line + " : Error, value not recognised");
                            break;
                        }
                        bxGame.console.Write(line + " : Switching to buffer " + variable);
                        break;

                    default:
                        bxGame.console.Write(line + " : Command not recognised");
                        break;
                }
            }
            else
            {
                bxGame.console.Write(line + " : Error, no value specified");
            }

            currentLine = "";
        }

        public override void Draw()
        {
            // Nothing is drawn before state 4, so the console appears only after the opening delay
            // has passed.
            switch (state)
            {  
                case 1:
                case 2:
                case 3:
                    break;

                case 4:

                    // Begins and ends its own sprite batch, so this Draw must not run inside
                    // another Begin/End pair.
                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    // draw console background
                    rect = new Rectangle(0, 0, 1280, 394);
                    // The layout is fixed to a 1280-pixel width: a translucent backdrop from y 0
                    // to 394, a one-pixel line, a 16-pixel input strip at 395 and a closing line
                    // at 411.
                    bxGame.spriteBatch.Draw(txPixel, rect, new Color(0, 0, 0,  0.8f));

                    // draw topline
                    rect = new Rectangle(0, 394, 1280, 1);
                    bxGame.spriteBatch.Draw(txPixel, rect, new Color(1, 1, 1, 0.5f));

                    // draw input box
                    rect = new Rectangle(0, 395, 1280, 16);
                    bxGame.spriteBatch.Draw(txPixel, rect, new Color(0, 0, 0, 0.9f));

                    // draw bottomline
                    rect = new Rectangle(0, 411, 1280, 1);
                    bxGame.spriteBatch.Draw(txPixel, rect, new Color(1, 1, 1, 0.5f));

                    float y = 0;
                    int visibleStart = 0;
                    int visibleEnd = 0;

                    if (output.Count < 31)
                    {
                        visibleStart = 0;
                        visibleEnd = output.Count - 1;
                    }
                    else
                    {
                        visibleStart = output.Count - 30;
                        visibleEnd = output.Count - 1;
                    }

                    for (int i = visibleStart; i < visibleEnd + 1; i++)
                    {
                        bxGame.spriteBatch.DrawString(sfKhmerui9, output[i], new Vector2(2, y), Color.White);
                        y += 13;
                    }

                    bxGame.spriteBatch.DrawString(sfKhmerui9, currentLine, new Vector2(2, 393), Color.White);
                    bxGame.spriteBatch.End();
                    break;

                default:
                    break;
            }

            
        }

        /// <summary>
        /// Appends without a length limit; the text is only seen once the console is open.
        /// </summary>
        public void Write(string line)
        {
            output.Add(line);
        }

        public List<string> Read(int line, int numLines)
        {
            List<string> read = new List<string>();

            return read;
        }

    }
}
