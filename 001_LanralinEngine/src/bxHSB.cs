/*
 * Converts hue, saturation and brightness into an XNA Color, rebuilding the colour whenever a
 * component changes. Hue is in degrees, while saturation and brightness are used as fractions from
 * 0 to 1.
 */
using Microsoft.Xna.Framework;

namespace Lanralin.Engine
{
    public class bxHSB
    {
        private float h;
        private float s;
        private float b;

        Color color;

        public float H
        {
            get { return h; }
            // The hue is wrapped into 0 to 360, e.g. 400 becomes 40 and -30 becomes 330.
            set { h = (value % 360 + 360) % 360; GenerateColor(); }
        }

        public float S
        {
            get { return s; }
            set { s = value; GenerateColor(); }
        }

        public float B
        {
            get { return b; }
            set { b = value; GenerateColor(); }
        }

        public bxHSB(float inH, float inS, float inB)
        {
            h = (inH % 360 + 360) % 360;
            s = inS;
            b = inB;
            GenerateColor();
        }

        /// <summary>
        /// Setting Color directly does not update H, S or B, and the next component change
        /// overwrites it.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public Vector3 Vector3
        {
            // The components are the colour's byte values, 0 to 255, not fractions.
            get { return new Vector3(color.R, color.G, color.B); }
        }

        private void GenerateColor()
        {
            // Zero saturation gives a grey at the brightness value.
            if (s == 0)
            {
                color = new Color(b, b, b);
                return;
            }

            int i;

            // The hue picks one of six 60-degree sectors and a fraction within it. Example: h 200,
            // s 1, b 1 gives i 3, f 0.333, p 0 and q 0.667, so case 3 yields (0, 0.667, 1).
            float f = h / 60;
            i = (int)f;
            f = f - i;

            float p = b * (1 - s);
            float q = b * (1 - (s * f));
            float t = b * (1 - (s * (1 - f)));

            switch (i)
            {
                case 0:
                    color = new Color(b, t, p);
                    break;
                case 1:
                    color = new Color(q, b, p);
                    break;
                case 2:
                    color = new Color(p, b, t);
                    break;
                case 3:
                    color = new Color(p, q, b);
                    break;

                case 4:
                    color = new Color(t, p, b);
                    break;

                default:
                    // Sector 5.
                    color = new Color(b, p, q);
                    break;
            }
        }
    }
}
