/*
 * Wraps one System.Random and records each result, as a float, in the public value field, which
 * the constructor fills with a first draw.
 */
using System;

namespace Lanralin.Engine
{
    public class bxRandom
    {
        public float value;

        private Random generator;

        public bxRandom()
        {
            generator = new Random();
            value = generator.Next();
        }

        public float Next()
        {
            value = generator.Next();
            return value;
        }

        public float Next(int max)
        {
            value = generator.Next(max);
            return value;
        }

        public float NextFloat()
        {
            value = (float)generator.NextDouble();
            return value;
        }

        public float NextFloat(int max)
        {
            // Scales a double in [0,1) to [0,max), e.g. 0.25 with max 8 gives 2.
            value = (float)(generator.NextDouble() * max);
            return value;
        }
    }
}
