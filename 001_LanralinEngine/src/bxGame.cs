/*
 * Serves as the engine's hub: a Game subclass whose static fields hold the graphics objects, every
 * manager and the shared timing values, so the rest of the engine reaches them through bxGame. The
 * constructor sets up the graphics manager and content tracker. Initialize switches to full screen
 * at the desktop resolution and creates the managers. Each frame, Update and Draw first refresh
 * the timing values and then hand off to the screen manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Gardeto.Content; // Content Tracker


namespace Lanralin.Engine
{
    public class bxGame : Game
    {
        // time
        public static float timeDilation = 1;
        /// <summary>
        /// Frame time in milliseconds divided by timeDilation; screens add it to their timers.
        /// </summary>
        public static float deltaTime = 0;
        public static double totalTime = 0;

        public static bxGame core;
        public static GraphicsDeviceManager graphics;
        public static GraphicsDevice device;
        public static SpriteBatch spriteBatch;
        public static BasicEffect basicEffect;

        //variables
        protected bxRendererType rendererType = bxRendererType.deferred;
        public static bxRenderManager renderManager;
        public static bxParticleManager particleManager;
        public static bxSoundManager soundManager;
        public static bxInputManager inputManager;
        public static bxFontManager fontManager;
        public static bxPhysicsManager physicsManager;
        public static bxScreenManager screenManager;
        public static bxSceneManager sceneManager;
        public static bxRandom random;
        public static bxConsole console;
        public static ContentTracker content;

        // resolution
        public int desktopWidth;
        public int desktopHeight;

        //sprites
        public static bxButtonSprites buttonSprites;

        public bxGame()
        {
            core = this;
            graphics = new GraphicsDeviceManager(this);
            // Game.Content and the static content field refer to the same tracker, which the
            // managers use for loading.
            Content = content = new ContentTracker(Services);
            Content.RootDirectory = "Content";

        }

        protected override void Initialize()
        {
            device = graphics.GraphicsDevice;

            IsFixedTimeStep = true;

            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.IsFullScreen = true;
            // The back buffer takes the current display mode, so the resolution follows the
            // monitor.
            graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
            graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;

            // Multisampling is only switched off for renderers other than deferred; the deferred
            // renderer keeps the default.
            if (rendererType != bxRendererType.deferred)
            {
                graphics.PreferMultiSampling = false;
            }
            

            graphics.ApplyChanges();

            Window.Title = "Lanralin Engine";

            // Instantiate game managers
            random = new bxRandom();
            particleManager = new bxParticleManager();
            // The renderer must exist before the console below, because the bxScreen constructor
            // reads renderManager's screen size. The reach case assigns no renderer.
            switch (rendererType)
            {
                case bxRendererType.forward:
                    renderManager = new bxForwardRenderer();
                    break;
                case bxRendererType.deferred:
                    renderManager = new bxDeferredRenderer();
                    break;
                case bxRendererType.reach:
                    break;
                default:
                    break;
            }
            console = new bxConsole();
            soundManager = new bxSoundManager();
            inputManager = new bxInputManager();
            screenManager = new bxScreenManager();
            sceneManager = new bxSceneManager();
            buttonSprites = new bxButtonSprites();

            // add game screens
            screenManager.Add(soundManager, Levels.Above, null); // sound manager
            // Above every other screen, so that while open it stops their input.
            screenManager.Add(console, Levels.Above + 1);

            // XNA calls LoadContent from base.Initialize, so spriteBatch exists only after every
            // manager above is built; their constructors cannot draw.
            base.Initialize();
        }
        private void PreparingDeviceSettingsEventHandler(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pParameters = e.GraphicsDeviceInformation.PresentationParameters;
            // Asks for a 32-bit colour back buffer and a 24-bit depth buffer without stencil.
            pParameters.BackBufferFormat = SurfaceFormat.Color;
            pParameters.DepthStencilFormat = DepthFormat.Depth24;
        }
        public void SetFixedTimeStep(bool inBool)
        {
            // Vsync follows the fixed-step setting: both on or both off.
            core.IsFixedTimeStep = inBool;
            if (inBool)
            {
                graphics.SynchronizeWithVerticalRetrace = true;
            }
            else
            {
                graphics.SynchronizeWithVerticalRetrace = false;
            }
            graphics.ApplyChanges();
        }
        public void SetFullScreen(bool inBool)
        {
            graphics.IsFullScreen = inBool;
            graphics.ApplyChanges();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(device);
        }

        protected override void UnloadContent()
        {

        }

        private void TimeDilation(ref GameTime gameTime)
        {
            // Dividing by timeDilation slows screen timers: a 16.7 ms frame at a dilation of 2
            // gives 8.35. totalTime is not dilated.
            deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / timeDilation;
            totalTime = gameTime.TotalGameTime.TotalMilliseconds;
        }

        protected override void Update(GameTime gameTime)
        {
            // Timing comes first, and input is updated before the screens, so screens see this
            // frame's presses.
            TimeDilation(ref gameTime);
            particleManager.Update();
            inputManager.Update();
            screenManager.Update();

            base.Update(gameTime);

        }

        protected override void Draw(GameTime gameTime)
        {
            // Timing is refreshed for drawing too, so deltaTime matches this call's gameTime.
            TimeDilation(ref gameTime);
            screenManager.Draw();
            base.Draw(gameTime);

        }

    }
}
