// Stand-in for the ProjectMercury particle library, which no package registry serves: a small
// working replacement holding only the members the Lanralin engine and game call.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace ProjectMercury
{
    /// <summary>A closed interval that values are drawn from at random.</summary>
    public struct Range
    {
        public float Minimum;
        public float Maximum;

        public Range(float min, float max)
        {
            Minimum = min;
            Maximum = max;
        }

        public float Sample(Random random)
        {
            return Minimum + (float)random.NextDouble() * (Maximum - Minimum);
        }
    }

    /// <summary>One range per colour channel.</summary>
    public struct ColourRange
    {
        public Range Red;
        public Range Green;
        public Range Blue;

        public Vector3 Sample(Random random)
        {
            return new Vector3(Red.Sample(random), Green.Sample(random), Blue.Sample(random));
        }
    }

    /// <summary>A set of emitters triggered and updated together.</summary>
    public class ParticleEffect
    {
        public List<AbstractEmitter> Emitters = new List<AbstractEmitter>();

        public void Trigger(ref Vector3 position)
        {
            foreach (AbstractEmitter emitter in Emitters)
                emitter.Trigger(ref position);
        }

        public void Update(float seconds)
        {
            foreach (AbstractEmitter emitter in Emitters)
                emitter.Update(seconds);
        }
    }

    /// <summary>
    /// Reads the particle effects the content stand-in writes: an emitter count, then per emitter
    /// its texture asset path, budget, term (seconds of life), release quantity, speed range,
    /// scale range, opacity, colour ranges (red, green, blue) and its colour interpolators.
    /// </summary>
    public class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            ParticleEffect effect = new ParticleEffect();
            int emitters = input.ReadInt32();
            for (int i = 0; i < emitters; i++)
            {
                AbstractEmitter emitter = new AbstractEmitter();
                emitter.ParticleTextureAssetPath = input.ReadString();
                emitter.Budget = input.ReadInt32();
                emitter.Term = input.ReadSingle();
                emitter.ReleaseQuantity = input.ReadInt32();
                emitter.ReleaseSpeed = new Range(input.ReadSingle(), input.ReadSingle());
                emitter.ReleaseScale = new Range(input.ReadSingle(), input.ReadSingle());
                emitter.ReleaseOpacity = input.ReadSingle();
                emitter.ReleaseColour.Red = new Range(input.ReadSingle(), input.ReadSingle());
                emitter.ReleaseColour.Green = new Range(input.ReadSingle(), input.ReadSingle());
                emitter.ReleaseColour.Blue = new Range(input.ReadSingle(), input.ReadSingle());
                int modifiers = input.ReadInt32();
                for (int m = 0; m < modifiers; m++)
                    emitter.Modifiers.Add(new ColourInterpolator2 { InitialColour = input.ReadVector3(), FinalColour = input.ReadVector3() });
                effect.Emitters.Add(emitter);
            }
            return effect;
        }
    }
}
