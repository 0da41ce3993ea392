using Microsoft.Xna.Framework;
using Lanralin.Engine;
using Lanralin.Example;
using Xunit;

namespace Lanralin.Tests
{
    /// <summary>
    /// The engine's example draws the map "room" through the deferred renderer. Points are in the
    /// engine's coordinates: the map's (x, y, z) is (x, z, -y) here.
    /// </summary>
    public class ExampleTests
    {
        private static int Brightness(Color c)
        {
            return c.R + c.G + c.B;
        }

        [Fact]
        public void TheRoomShowsItsLightsAndSkyFromTheMapsCamera()
        {
            using (ExampleGame game = new ExampleGame())
            {
                for (int i = 0; i < 3; i++)
                    game.RunOneFrame();

                ExampleScreen screen = (ExampleScreen)bxGame.screenManager.screens[1];
                bxFPSCamera camera = screen.camera;
                bxRenderManager renderer = bxGame.renderManager;
                Color[] image = new Color[renderer.screenWidth * renderer.screenHeight];
                renderer.rtPostProcess[renderer.iPPindex].GetData(image);

                Color At(float x, float y, float z)
                {
                    Vector4 clip = Vector4.Transform(new Vector4(x, y, z, 1), camera.viewMatrix * camera.projectionMatrix);
                    int px = (int)((clip.X / clip.W + 1) / 2 * renderer.screenWidth);
                    int py = (int)((1 - clip.Y / clip.W) / 2 * renderer.screenHeight);
                    return image[py * renderer.screenWidth + px];
                }

                // The floor under the spot light against the floor beyond its cone.
                Assert.True(Brightness(At(10, 0, -10)) > Brightness(At(30, 0, -25)) + 60);
                // The wall that faces the directional light against the one that faces away.
                Assert.True(Brightness(At(40, 12, 0)) > Brightness(At(0, 12, -40)) + 60);
                // The sky's cube map above the far corner.
                Assert.Equal(new Color(0x30, 0x60, 0xa0), At(200, 60, -200));

                // A second spot light in the same place, turned to the ceiling, adds to the light
                // on the floor and takes none of it away.
                bxBspMap map = bxGame.sceneManager.scenes[screen.sceneID].sceneBsps[0];
                map.spotLights.Add(new bxDeferredSpotLight(map.spotLights[0].position, Color.White, 60, Vector3.Up, 50, 1));
                game.RunOneFrame();
                renderer.rtPostProcess[renderer.iPPindex].GetData(image);
                Assert.True(Brightness(At(10, 0, -10)) > Brightness(At(30, 0, -25)) + 60);

                // The map's tree puts a point in the room in the room's cluster, and one beyond
                // its walls outside.
                Assert.Equal(0, map.FindCluster(new Vector3(10, 5, -10)));
                Assert.Equal(-1, map.FindCluster(new Vector3(60, 5, -10)));
            }
        }
    }
}
