// Stand-in for the ProjectMercury particle library: draws live particles as camera-facing
// textured quads through MonoGame's BasicEffect.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    public class QuadRenderer
    {
        private readonly int capacity;
        private VertexPositionColorTexture[] vertices;
        private short[] indices;
        private BasicEffect basicEffect;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        /// <summary>Capacity is the most particles drawn for one emitter in one call.</summary>
        public QuadRenderer(int capacity)
        {
            this.capacity = capacity;
        }

        public void LoadContent(ContentManager content)
        {
            basicEffect = new BasicEffect(GraphicsDeviceService.GraphicsDevice) { TextureEnabled = true, VertexColorEnabled = true };
            vertices = new VertexPositionColorTexture[capacity * 4];
            indices = new short[capacity * 6];
            for (int i = 0; i < capacity; i++)
            {
                indices[i * 6] = (short)(i * 4);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 2);
                indices[i * 6 + 4] = (short)(i * 4 + 1);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
        }

        public void RenderEffect(ParticleEffect effect, ref Matrix world, ref Matrix view, ref Matrix projection, ref Vector3 cameraPosition)
        {
            GraphicsDevice device = GraphicsDeviceService.GraphicsDevice;
            // The camera's own right and up axes, so every quad faces it.
            Matrix cameraWorld = Matrix.Invert(view);
            Vector3 right = cameraWorld.Right;
            Vector3 up = cameraWorld.Up;

            basicEffect.World = world;
            basicEffect.View = view;
            basicEffect.Projection = projection;
            // Every emitter is drawn with additive blending here, whatever blend mode it names;
            // ProjectMercury's own renderers set the blend state from each emitter's BlendMode.
            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            foreach (AbstractEmitter emitter in effect.Emitters)
            {
                int count = System.Math.Min(emitter.ActiveParticlesCount, capacity);
                if (count == 0 || emitter.ParticleTexture == null)
                    continue;

                for (int i = 0; i < count; i++)
                {
                    Particle p = emitter.Particles[i];
                    Vector3 r = right * (p.Scale / 2);
                    Vector3 u = up * (p.Scale / 2);
                    Color colour = new Color(p.Colour) * p.Opacity;
                    vertices[i * 4] = new VertexPositionColorTexture(p.Position - r + u, colour, new Vector2(0, 0));
                    vertices[i * 4 + 1] = new VertexPositionColorTexture(p.Position + r + u, colour, new Vector2(1, 0));
                    vertices[i * 4 + 2] = new VertexPositionColorTexture(p.Position - r - u, colour, new Vector2(0, 1));
                    vertices[i * 4 + 3] = new VertexPositionColorTexture(p.Position + r - u, colour, new Vector2(1, 1));
                }

                basicEffect.Texture = emitter.ParticleTexture;
                basicEffect.CurrentTechnique.Passes[0].Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }
        }
    }
}
