/*
 * Base class for game screens. It has four flags that the screen manager reads, and each flag's
 * setter asks bxGame.screenManager to re-evaluate screens. A state counter and timer let derived
 * screens act as simple state machines. The constructors call the virtual Initialize and
 * LoadContent and then reset state to 0, and the first Update moves it to 1.
 */
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public abstract class bxScreen
    {
        #region Getters / Setters

        protected bool isActive;
        [DefaultValue(false)]
        public bool IsActive
        {
            get { return isActive; }
            // Assigning the protected field instead skips this notification.
            set { isActive = value; bxGame.screenManager.UpdateScreens(); }
        }

        protected bool stopUpdate;
        [DefaultValue(false)]
        public bool StopUpdate
        {
            get { return stopUpdate; }
            set { stopUpdate = value; bxGame.screenManager.UpdateScreens(); }
        }

        protected bool stopDraw;
        [DefaultValue(false)]
        public bool StopDraw
        {
            get { return stopDraw; }
            set { stopDraw = value; bxGame.screenManager.UpdateScreens();  }
        }

        protected bool stopInput;
        [DefaultValue(false)]
        public bool StopInput
        {
            get { return stopInput; }
            set { stopInput = value; bxGame.screenManager.UpdateScreens(); }
        }

        #endregion
        #region Variables

        protected float fTimer;
        protected int frameCount;
        protected int state;
        protected bool firstFrame = true;
        protected PlayerIndex playerIndex;
        public PlayerIndex? controllingPlayer;
        public Viewport viewport;

        #endregion
        #region Initialisers

        public bxScreen(bool activate)
        {
            Initialize();
            LoadContent();
            state = 0;
            // Set after Initialize, so it overrides any value Initialize gave isActive.
            isActive = activate;
        }

        public bxScreen()
        {
            // bxGame.renderManager must already exist here.
            viewport = new Viewport(0, 0, bxGame.renderManager.screenWidth, bxGame.renderManager.screenHeight);
            Initialize();
            LoadContent();
            state = 0;
        }

        #endregion

        #region Overridden Methods

        public virtual void Initialize()
        {

        }

        public virtual void LoadContent()
        {

        }

        public virtual void UnloadContent()
        {

        }

        public virtual void Update()
        {
            if (state == 0)
            {
                fTimer = 0;
                state++;
            }
            else
            {
                fTimer += bxGame.deltaTime;
            }

            frameCount++;
            // firstFrame turns false on the second Update after construction or after a switch.
            if (frameCount == 2)
            {
                firstFrame = false;
            }
        }

        public virtual void Input()
        {

        }

        public virtual void Draw()
        {

        }

        public virtual void Render()
        {

        }

        public virtual void SwitchState(int newState)
        {
            // Update runs straight away, so the new state's logic runs in the same frame, with
            // frameCount 1 and fTimer already one deltaTime. A derived Update that calls
            // SwitchState carries on after it returns.
            state = newState;
            fTimer = 0;
            frameCount = 0;
            firstFrame = true;

            Update();
        }
        #endregion


    }
}
