using System;
using Microsoft.Xna.Framework;

namespace Lanralin.Game
{
    /// <summary>
    /// A positron camera support class and camera collection.
    /// </summary>
    public class positronCamera
    {

        //a name of this camera - used for matching.
        public readonly string name;

        /// <summary>
        /// distance of the camera from the bike, backwards
        /// </summary>
        public readonly float distance;

        /// <summary>
        /// The offset of the bike in that it's not centered in the screen
        /// </summary>
        public readonly float offset;

        /// <summary>
        /// height of the camera
        /// </summary>
        public readonly float height;

        /// <summary>
        /// rate at which the camera moves toward its target
        /// </summary>
        public readonly float lerpMultAdd;

        /// <summary>
        /// distance of the point the camera looks at
        /// </summary>
        public readonly float targetDistance;

        /// <summary>
        /// height of the point the camera looks at
        /// </summary>
        public readonly float targetHeight;

        /// <summary>
        /// sideways offset of the point the camera looks at
        /// </summary>
        public readonly float targetOffset;

        /// <summary>
        /// The parameter order is distance, height, offset, which differs from the field order, so
        /// the rows in the cameras table must follow this signature.
        /// </summary>
        public positronCamera(string inName,
            float inDistance, float inHeight, float inOffset,
            float inLerpMultAdd,
            float inTargetDistance, float inTargetHeight, float inTargetOffset)
        {
            name = inName;

            distance = inDistance;
            offset = inOffset;
            height = inHeight;

            lerpMultAdd = inLerpMultAdd;

            targetDistance = inTargetDistance;
            targetHeight = inTargetHeight;
            targetOffset = inTargetOffset;
        }

        /// <summary>
        /// Entries are indexed by positronCameras and named after them. The lerp rate sets how
        /// fast the camera settles: the first-person camera at .05 follows almost rigidly, while
        /// the crashed camera at .00025 drifts slowly.
        /// </summary>
        public static positronCamera[] cameras = new positronCamera[] {
            new positronCamera("crashed", -15, 40, 4,  .00025f, 15, 0, -4),
            new positronCamera("default", -60, 40, 4, .001f,    80, 0,  0),

            new positronCamera("firstperson", 7, 9, 0, .05f, 80, 9, 0)
        };
    }

    /// <summary>
    /// A support and factory class for bikes. Holds the different bike stats.
    /// </summary>
    public class positronBike
    {
        /// <summary>
        /// A Name for the bike as well as its filename
        /// </summary>
        public readonly string Name;
        public readonly string Filename;

        /// <summary>
        /// Base speeds of each bike after acceleration
        /// </summary>
        public readonly float Speed;
        public readonly float Boost;

        /// <summary>
        /// Turning speed
        /// </summary>
        public readonly float Turning;

        /// <summary>
        /// integer values for display in the "character selection" window
        /// </summary>
        public readonly int iSpeed;
        public readonly int iBoost;
        public readonly int iTurning;

        /// <summary>
        /// the cruising top speed the bike is expected to support during straight-away races.
        /// </summary>
        public readonly float Top;

        public positronBike(string name, string filename, float speed, float boost, float turning, float top)
        {
            Name = name;
            Filename = filename;

            // The display values are truncated casts, so a fractional stat such as 2.7 shows as 2
            // while the float fields keep the full value.
            iSpeed = (int)speed;
            iBoost = (int)boost;
            iTurning = (int)turning;

            Top = top;

            // Speed and boost map linearly: stat 0 gives 0.15, stat 1 gives 0.2, and stat 3 gives
            // 0.3. Boost uses the same formula as speed.
            Speed = (0.6f + 0.2f * speed) * .25f;
            Boost = (0.6f + 0.2f * boost) * .25f;
            // Each turning point doubles the rate. Turning 3 gives PiOver2 / 66.67, about 0.0236,
            // and turning 1 gives PiOver2 / 266.67, about 0.0059.
            Turning = MathHelper.PiOver2 / (33.333332f * (float)Math.Pow(2, (4 - turning)));
        }

        /// <summary>
        /// Filenames need not be unique; "Menu" and "Scorpion" both load "1". Each entry's stats
        /// are given in the order speed, boost, turning, top.
        /// </summary>
        public static positronBike[] Bikes = new positronBike[]
        {
            new positronBike("Menu", "1", 0.0f, 1.0f, 3.0f, 12.55f),
            new positronBike("Eagle", "2", 1.0f, 3.0f, 3.0f, 12.55f),
            new positronBike("Scorpion", "1", 2.0f, 2.0f, 2.0f, 11.68f),
            new positronBike("Dragon", "3", 3.0f, 1.0f, 1.0f, 11.89f),
        };

        /// <summary>
        /// Colors provides the hue values of the base bike colors (0-7).
        /// </summary>
        public static float[] Colors = new float[]
        {
            0.0f, //white
            21.0f, //red
            47.0f,  //orange
            90.0f, //yellow
            165.0f, //green
            190.0f, //teal
            272.0f, //blue
            317.0f, //purple
        };

        /// <summary>
        /// BikeState - Stopped, Driving, Crashed
        /// </summary>
        public enum State
        {
            /// <summary>
            /// The members follow the race in order, from the countdown to driving to the crash.
            /// </summary>
            Stopped,    //waiting for the clock to tick to zero
            Driving,    //no longer waiting for the clock
            Crashed,    //finished moving
        }
    }

}
