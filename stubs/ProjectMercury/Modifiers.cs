// Stand-in for the ProjectMercury particle library: the modifiers applied to live particles.
using Microsoft.Xna.Framework;
using ProjectMercury.Emitters;

namespace ProjectMercury.Modifiers
{
    public abstract class AbstractModifier
    {
        public abstract void Process(ref Particle particle);
    }

    /// <summary>Colours each particle from InitialColour at release to FinalColour at expiry.</summary>
    public class ColourInterpolator2 : AbstractModifier
    {
        public Vector3 InitialColour;
        public Vector3 FinalColour;

        public override void Process(ref Particle particle)
        {
            particle.Colour = Vector3.Lerp(InitialColour, FinalColour, particle.Age);
        }
    }
}
