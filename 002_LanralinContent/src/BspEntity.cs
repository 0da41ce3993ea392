/*
 * Holds one map entity's string key/value pairs, which the BSP content reader fills, and reads
 * typed values out of them. Each getter parses with the invariant culture and falls back to a
 * fixed default when its key is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Lanralin.Content
{
    public class BspEntity
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparer. The reader fills this through Add,
        /// so a repeated key within one entity throws.
        /// </summary>
        public Dictionary<string, string> data;

        public BspEntity()
        {
            data = new Dictionary<string, string>();
        }

        /// <summary>
        /// Expects "x y z" split by single spaces, with a point for the decimals whatever the
        /// culture.
        /// </summary>
        public Vector3 GetOrigin()
        {
            if (data.ContainsKey("origin"))
            {
                string origin = data["origin"];
                // Splitting on single spaces means a doubled space gives an empty part, which
                // float.Parse rejects. Fewer than three parts throws IndexOutOfRangeException, and
                // any part past the third is ignored.
                string[] parts = origin.Split(' ');
                float[] numbers = new float[3];
                numbers[0] = float.Parse(parts[0], CultureInfo.InvariantCulture);
                numbers[1] = float.Parse(parts[1], CultureInfo.InvariantCulture);
                numbers[2] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                return new Vector3(numbers[0], numbers[1], numbers[2]);
            }
            return Vector3.Zero;
        }

        public string GetTarget()
        {
            if (data.ContainsKey("target"))
            {
                return data["target"];
            }
            // A missing key gives the empty string rather than null.
            return "";
        }

        public float GetIntensity()
        {
            if (data.ContainsKey("intensity"))
            {
                return float.Parse(data["intensity"], CultureInfo.InvariantCulture);
            }
            // The default applies only when the key is absent; a present but malformed value
            // throws FormatException instead.
            return 10;
        }

        public float GetAngle()
        {
            if (data.ContainsKey("angle"))
            {
                return float.Parse(data["angle"], CultureInfo.InvariantCulture);
            }
            return 45;
        }
    }
}
