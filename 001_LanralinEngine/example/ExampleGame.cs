using Lanralin.Engine;

namespace Lanralin.Example
{
    /// <summary>
    /// The engine's example: a game that keeps the default renderer, the deferred one, and shows
    /// a compiled map from one of its cameras.
    /// </summary>
    public class ExampleGame : bxGame
    {
        protected override void Initialize()
        {
            base.Initialize();
            screenManager.Add(new ExampleScreen(), 1);
        }

        public static void Main()
        {
            using (ExampleGame game = new ExampleGame())
            {
                game.Run();
            }
        }
    }

    /// <summary>
    /// Adds a scene, loads the map "room" into it with its sky, and draws it each frame from the
    /// map's camera "view".
    /// </summary>
    public class ExampleScreen : bxScreen
    {
        public int sceneID;
        public bxFPSCamera camera;

        public override void Initialize()
        {
            isActive = true;

            sceneID = bxGame.sceneManager.Add();
            bxScene scene = bxGame.sceneManager.scenes[sceneID];
            scene.LoadBsp("room");
            scene.renderSky = true;

            BSPcamera view = scene.sceneBsps[0].cameras["view"];
            camera = new bxFPSCamera(this, viewport.AspectRatio, view.position, 70, 0, 0);
            camera.LookAt(view.position, view.target);
        }

        public override void Draw()
        {
            bxGame.renderManager.Render(sceneID, camera);
        }
    }
}
