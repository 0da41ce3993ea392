using Microsoft.Xna.Framework;
using Lanralin.Engine;

namespace Lanralin.Game
{
    /// <summary>
    /// The game: the engine on the forward renderer, with the sky colour and the segment test its
    /// screens and bikes share.
    /// </summary>
    public class Positron : bxGame
    {
        /// <summary>
        /// Colour the screens clear to; UpdateSky moves its hue on.
        /// </summary>
        public static Color SkyColour;
        private static bxHSB hsbSky = new bxHSB(200, 0.8f, 0.25f);

        public Positron()
        {
            rendererType = bxRendererType.forward;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Below the intro's 2, so the intro, once added, stops the copyright screen.
            screenManager.Add(new screenCopyright(), 1);
        }

        /// <summary>
        /// Turns the sky's hue 0.005 degrees per millisecond of game time.
        /// </summary>
        public static void UpdateSky()
        {
            hsbSky.H += 0.005f * deltaTime;
            SkyColour = hsbSky.Color;
        }

        /// <summary>
        /// True when segment a1-a2 crosses segment b1-b2, ends included; parallel segments never
        /// cross.
        /// </summary>
        public static bool Intersects(ref Vector2 a1, ref Vector2 a2, ref Vector2 b1, ref Vector2 b2)
        {
            Vector2 a = a2 - a1;
            Vector2 b = b2 - b1;
            float denominator = a.X * b.Y - a.Y * b.X;
            if (denominator == 0)
                return false;

            Vector2 c = b1 - a1;
            float t = (c.X * b.Y - c.Y * b.X) / denominator;
            float u = (c.X * a.Y - c.Y * a.X) / denominator;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }
}
