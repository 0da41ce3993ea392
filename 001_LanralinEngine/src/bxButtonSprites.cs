/*
 * Draws gamepad button icons cut from one texture sheet, one 512-pixel cell per bxButtons value.
 * The constructor loads the sheet through bxGame.content and fills the cell table. The Draw
 * methods render a cell centred on a point at a requested pixel size through bxGame.spriteBatch,
 * which the caller must already have begun.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lanralin.Engine
{
    public enum bxButtons { A, B, X, Y, LT, RT, LB, RB }

    public class bxButtonSprites
    {
        private Texture2D txButtons;
        /// <summary>
        /// Holds a source rectangle for each of the eight enum values, so Draw finds an entry for
        /// any defined button.
        /// </summary>
        private Dictionary<bxButtons, Rectangle> rectButtons;

        public bxButtonSprites()
        {
            txButtons = bxGame.content.Load<Texture2D>("textures\\common\\buttons_white");
            rectButtons = new Dictionary<bxButtons, Rectangle>();
            rectButtons.Add(bxButtons.A, new Rectangle(0, 0, 512, 512));
            rectButtons.Add(bxButtons.B, new Rectangle(512, 0, 512, 512));
            rectButtons.Add(bxButtons.X, new Rectangle(1024, 0, 512, 512));
            rectButtons.Add(bxButtons.Y, new Rectangle(1536, 0, 512, 512));
            rectButtons.Add(bxButtons.LT, new Rectangle(0, 1024, 512, 512));
            rectButtons.Add(bxButtons.RT, new Rectangle(512, 1024, 512, 512));
            rectButtons.Add(bxButtons.LB, new Rectangle(1024, 1024, 512, 512));
            rectButtons.Add(bxButtons.RB, new Rectangle(1536, 1024, 512, 512));
        }

        public void Draw(bxButtons button, Vector2 position, float size, Color tint)
        {
            // Scale turns the wanted on-screen size into a fraction of the 512-pixel cell, e.g.
            // size 64 gives 0.125. The origin 256,256 is the cell centre, so position is the
            // icon's centre.
            float scale = (size / 512);
            bxGame.spriteBatch.Draw(txButtons, position, rectButtons[button], tint, 0, new Vector2(256, 256), scale, SpriteEffects.None, 0);
        }

        public void DrawShadowed(bxButtons button, Vector2 position, float size, Color tint)
        {
            float scale = (size / 512);
            // The black copy, offset 2 pixels right and down, is submitted first so the tinted
            // icon is drawn over it.
            bxGame.spriteBatch.Draw(txButtons, position + new Vector2(2,2), rectButtons[button], Color.Black, 0, new Vector2(256, 256), scale, SpriteEffects.None, 0);
            bxGame.spriteBatch.Draw(txButtons, position, rectButtons[button], tint, 0, new Vector2(256, 256), scale, SpriteEffects.None, 0);
        }

    }
}
