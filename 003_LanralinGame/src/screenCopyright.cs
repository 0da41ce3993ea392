using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Lanralin.Engine;


namespace Lanralin.Game
{
    class screenCopyright : bxScreen
    {
        Texture2D rt;

        public override void Initialize()
        {
            isActive = true;
            stopDraw = true;
            stopUpdate = true;
            //Audio
            bxGame.soundManager.PlayTheme();
        }

        public override void LoadContent()
        {
            rt = bxGame.content.Load<Texture2D>("textures\\copyright");
        }

        public override void UnloadContent()
        {
        }


        public override void Update()
        {
            base.Update();

            switch(state)
            {
                case 1:
                    // Adding 1000 moves fTimer past 500, so the menu and driving screens are added
                    // once; for example 150 becomes 1150.
                    if(fTimer > 100.0f && fTimer < 500.0f)
                    {
                        bxGame.screenManager.Add(new screenMenu(), 20);
                        bxGame.screenManager.Add(new screenDriving(), 15);
                        fTimer += 1000.0f;
                    }

                    // Once added, the logo screen (2) stops this screen's updates, so it is
                    // added once.
                    if(fTimer > 5000.0f)
                        bxGame.screenManager.Add(new screenTelberelLogo(), 2);
                break;
            }
        }



        public override void Draw()
        {
            // The sky is refreshed before the clear, so the background follows the current
            // SkyColour each frame.
            Positron.UpdateSky();
            bxGame.device.Clear(Positron.SkyColour);
            
            switch(state)
            {
                case 1:
                    bxGame.spriteBatch.Begin();

                    float scale = 1.0f;
                    int wX = bxGame.device.PresentationParameters.BackBufferWidth / 2;
                    int wY = bxGame.device.PresentationParameters.BackBufferHeight / 2;

                    // Half the width below 512 means a back buffer under 1024 pixels wide, so the
                    // image is drawn at half size.
                    if(wX < 512)
                        scale = 0.5f;

                    // Texture point (512, 256) is placed on the screen centre, and scaling happens
                    // about that point.
                    bxGame.spriteBatch.Draw(rt,
                    new Vector2(wX, wY),
                    null,
                    Color.White,
                    0f,
                    new Vector2(512, 256),
                    scale,
                    SpriteEffects.None,
                    0f);

                    bxGame.spriteBatch.End();
                break;
            }
            
        }
    }
}
