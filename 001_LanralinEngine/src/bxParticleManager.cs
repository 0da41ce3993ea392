/*
 * Loads particle effects through the content pipeline into a fixed 32-slot array, then steps and
 * draws every loaded one each frame. Add must run before an effect appears in Update and Render,
 * which both walk slots 0 to index−1 through one QuadRenderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;
using ProjectMercury.Renderers;
namespace Lanralin.Engine
{
    public class bxParticleManager
    {
        public bxParticleManager()
        {
            particleRenderer = new QuadRenderer(10000) { GraphicsDeviceService = bxGame.graphics };
            particleRenderer.LoadContent(bxGame.content);

            // Effects are never removed, so a 33rd Add call indexes past the array and throws.
            particleEffects = new ParticleEffect[32];
            index = 0;
        }

        public ParticleEffect Add(string particleFile)
        {
            particleEffects[index] = bxGame.content.Load<ParticleEffect>("particleeffects\\" + particleFile);
            for (int i = 0; i < particleEffects[index].Emitters.Count; i++)
            {
                // Each emitter is initialised and given a texture from the particles folder named
                // by its own asset path.
                particleEffects[index].Emitters[i].Initialise();
                particleEffects[index].Emitters[i].ParticleTexture = bxGame.content.Load<Texture2D>("particles\\" + particleEffects[index].Emitters[i].ParticleTextureAssetPath);
            }

            index++;

            return particleEffects[index - 1];
        }

        public void Render(bxFPSCamera inCamera)
        {
            Matrix matrix = Matrix.Identity;
            Vector3 cameraPosition = inCamera.Position;
            for (int i = 0; i < index; i++)
            {
                particleRenderer.RenderEffect(particleEffects[i], ref matrix, ref inCamera.viewMatrix, ref inCamera.projectionMatrix, ref cameraPosition);
            }
        }

        public void Update()
        {
            // Scales bxGame.deltaTime by 0.001, so 16 becomes 0.016 before it reaches each effect.
            deltaTime = 0.001f * bxGame.deltaTime;
            for (int i = 0; i < index; i++)
            {
                particleEffects[i].Update(deltaTime);
            }
        }

        private QuadRenderer particleRenderer;
        private ParticleEffect[] particleEffects;
        private int index;
        private float deltaTime;
    }
}
