// Stand-in for the ProjectMercury particle library: the emitter, which releases particles from a
// point in random directions and moves and ages them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Colour;
        public float Opacity;
        public float Scale;
        /// <summary>Fraction of the term lived, from 0 at release to 1 at expiry.</summary>
        public float Age;
    }

    public class AbstractEmitter
    {
        private static readonly Random random = new Random();

        public int Budget;
        /// <summary>Life of each particle in seconds.</summary>
        public float Term;
        public int ReleaseQuantity;
        public Range ReleaseSpeed;
        public Range ReleaseScale;
        public float ReleaseOpacity;
        public ColourRange ReleaseColour;
        public string ParticleTextureAssetPath;
        public Texture2D ParticleTexture;
        public List<AbstractModifier> Modifiers = new List<AbstractModifier>();

        public Particle[] Particles;
        public int ActiveParticlesCount;

        public void Initialise()
        {
            Particles = new Particle[Budget];
            ActiveParticlesCount = 0;
        }

        /// <summary>Releases ReleaseQuantity particles at the position, as far as the budget allows.</summary>
        public void Trigger(ref Vector3 position)
        {
            for (int i = 0; i < ReleaseQuantity && ActiveParticlesCount < Budget; i++)
            {
                Vector3 direction = new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
                if (direction != Vector3.Zero)
                    direction.Normalize();

                Particles[ActiveParticlesCount++] = new Particle
                {
                    Position = position,
                    Velocity = direction * ReleaseSpeed.Sample(random),
                    Colour = ReleaseColour.Sample(random),
                    Opacity = ReleaseOpacity,
                    Scale = ReleaseScale.Sample(random),
                    Age = 0f
                };
            }
        }

        /// <summary>Moves and ages the live particles, drops the expired ones and applies the modifiers.</summary>
        public void Update(float seconds)
        {
            int i = 0;
            while (i < ActiveParticlesCount)
            {
                Particles[i].Age += seconds / Term;
                if (Particles[i].Age >= 1f)
                {
                    Particles[i] = Particles[--ActiveParticlesCount];
                    continue;
                }

                Particles[i].Position += Particles[i].Velocity * seconds;
                foreach (AbstractModifier modifier in Modifiers)
                    modifier.Process(ref Particles[i]);
                i++;
            }
        }
    }
}
