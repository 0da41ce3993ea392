/*
 * Keeps SpriteFonts loaded by name and draws gamepad icons from a button sheet laid out in
 * 64-pixel cells, four to a row. LoadFont must run for a name before fonts[name] is read.
 * DrawButton picks a cell by a lowercase name and draws it through bxGame.spriteBatch, which the
 * caller must already have begun.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    /// <summary>
    /// Replacement spritefont-esque manager
    /// </summary>
    public class bxFontManager
    {
        /// <summary>
        /// Keyed by the asset name under the fonts content folder.
        /// </summary>
        public Dictionary<string, SpriteFont> fonts;

        /// <summary>
        /// A source rectangle reused across calls; only its X and Y change, so it stays 64 by 64.
        /// </summary>
        private Rectangle rectButton;

        private Texture2D txButtons;

        public bxFontManager()
        {
            fonts = new Dictionary<string, SpriteFont>();
            rectButton = new Rectangle(0, 0, 64, 64);
            txButtons = bxGame.content.Load<Texture2D>("textures\\common\\buttons");
        }

        public void LoadFont(string fontName)
        {
            // Each name is loaded once. Repeat calls skip the load but still set the spacing.
            if (!fonts.ContainsKey(fontName))
            {
                fonts.Add(fontName, bxGame.content.Load<SpriteFont>("fonts\\" + fontName));
            }

            // Spacing adds pixels between characters; every font passed through here gets 4.
            fonts[fontName].Spacing = 4;
        }

        public void Draw(string text, string fontName)
        {

        }

        // Buttont to draw, position, colour
        public void DrawButton(string inButton, Vector2 inPosition, Color inColor)
        {
            // Cells run left to right in rows of four, so X is the column times 64 and Y the row
            // times 64. For example, 'rb' is row 2, column 3, giving 192,128, and 'dpad' starts a
            // fifth row at y 256.
            switch (inButton)
            {
                case "a":
                    rectButton.X = 0;
                    rectButton.Y = 0;
                    break;

                case "b":
                    rectButton.X = 64;
                    rectButton.Y = 0;
                    break;

                case "x":
                    rectButton.X = 128;
                    rectButton.Y = 0;
                    break;

                case "y":
                    rectButton.X = 192;
                    rectButton.Y = 0;
                    break;

                case "ls":
                    rectButton.X = 0;
                    rectButton.Y = 64;
                    break;

                case "rs":
                    rectButton.X = 64;
                    rectButton.Y = 64;
                    break;

                case "back":
                    rectButton.X = 128;
                    rectButton.Y = 64;
                    break;

                case "start":
                    rectButton.X = 192;
                    rectButton.Y = 64;
                    break;

                case "lt":
                    rectButton.X = 0;
                    rectButton.Y = 128;
                    break;

                case "rt":
                    rectButton.X = 64;
                    rectButton.Y = 128;
                    break;

                case "lb":
                    rectButton.X = 128;
                    rectButton.Y = 128;
                    break;

                case "rb":
                    rectButton.X = 192;
                    rectButton.Y = 128;
                    break;

                case "up":
                    rectButton.X = 0;
                    rectButton.Y = 192;
                    break;

                case "down":
                    rectButton.X = 64;
                    rectButton.Y = 192;
                    break;

                case "left":
                    rectButton.X = 128;
                    rectButton.Y = 192;
                    break;

                case "right":
                    rectButton.X = 192;
                    rectButton.Y = 192;
                    break;

                case "dpad":
                    rectButton.X = 0;
                    rectButton.Y = 256;
                    break;

                // An unknown name leaves X and Y as the previous call set them, so the last icon
                // drawn is repeated. Before any match, that is the 'a' cell.
                default:
                    break;
            }

            // Drawn at its full 64-pixel size, with the position as the top-left corner.
            bxGame.spriteBatch.Draw(txButtons, inPosition, rectButton, inColor);
        }

    }

}
