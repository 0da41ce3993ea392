/*
 * Keeps screens keyed by their draw order and decides, from the topmost down, which of them are
 * drawn, updated and given input. Add stores a screen with a fresh status record and calls
 * UpdateScreens, which recomputes those three flags; Update and Draw then act only on the flags,
 * walking draw orders from lowest to highest. Flags change only when UpdateScreens runs, so a
 * screen's IsActive or Stop settings take effect after the next Add or a direct UpdateScreens
 * call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Lanralin.Engine
{
    /// <summary>
    /// Draw orders the engine itself registers screens at; Above lies over every screen of the
    /// game.
    /// </summary>
    public static class Levels
    {
        public const int Above = 100;
    }

    /// <summary>
    /// Per-screen results of UpdateScreens, read by Update and Draw.
    /// </summary>
    public class bxScreenStatus
    {
        public bool draw;
        public bool update;
        public bool input;
    }

    public class bxScreenManager
    {
        /// <summary>
        /// Draw orders of screens that other screens look up by name.
        /// </summary>
        public enum ScreenIndex
        {
            HudDemo = 20,
        }

        #region Fields
        /// <summary>
        /// Draw orders of all added screens, kept ascending outside UpdateScreens.
        /// </summary>
        private List<int> screenOrder = new List<int>();
        /// <summary>
        /// Rebuilt each Update so that screens added during Input or Update do not change the lists
        /// being walked.
        /// </summary>
        private List<int> screenUpdates = new List<int>();
        private List<int> screenInputs = new List<int>();
        public Dictionary<int, bxScreen> screens = new Dictionary<int, bxScreen>();
        private Dictionary<int, bxScreenStatus> screenStatus = new Dictionary<int, bxScreenStatus>(); 
        #endregion

        #region Initialization

        public bxScreenManager()
        {

        } 

        #endregion
        #region LoadContent and UnloadContnet

        protected void LoadContent()
        {

        }

        protected void UnloadContent()
        {
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Runs input and update on the screens flagged for them.
        /// </summary>
        public void Update()
        {
            screenUpdates.Clear();
            screenInputs.Clear();

            foreach (int index in screenOrder)
            {
                if (screenStatus[index].update == true)
                {
                    screenUpdates.Add(index);
                }

                if (screenStatus[index].input == true)
                {
                    screenInputs.Add(index);
                }
            }

            // Every flagged screen gets Input before any gets Update.
            foreach (int index in screenInputs)
            {
                screens[index].Input();
            }
            foreach (int index in screenUpdates)
            {
                screens[index].Update();
            }
            
        }

        public void Draw()
        {
            foreach (int index in screenOrder)
            {
                if (screenStatus[index].draw == true)
                {
                    screens[index].Draw();
                }
            }
        }

        /// <summary>
        /// A draw order already in use makes Dictionary.Add throw; the catch then re-initialises
        /// the existing screen, drops the passed one and only refreshes the flags.
        /// </summary>
        public void Add(bxScreen screen, int drawOrder, PlayerIndex? controllingPlayer = null)
        {
            try
            {
                screens.Add(drawOrder, screen);
            }
            catch
            {
                screens[drawOrder].Initialize();
                UpdateScreens();
                return;
            }

            screenStatus.Add(drawOrder, new bxScreenStatus());
            screenOrder.Add(drawOrder);
            UpdateScreens();
        }
        #endregion

        public void UpdateScreens()
        {
            // Sorted descending so the walk starts at the topmost screen.
            screenOrder.Sort();
            screenOrder.Reverse();

            // Each Stop flag, once set by an active screen, clears that flag for every screen
            // below it while the blocking screen keeps its own. Example: orders 100, 20, 10 with
            // 100 active and StopUpdate set leave 20 and 10 un-updated but still drawn and given
            // input if active.
            bool StopDrawing = false;
            bool StopUpdating = false;
            bool StopInput = false;

            foreach (int index in screenOrder)
            {
                //drawing
                if (!StopDrawing)
                {
                    if (screens[index].IsActive == true)
                    {
                        screenStatus[index].draw = true;
                    }
                    else
                    {
                        screenStatus[index].draw = false;
                    }
                }
                else
                {
                    screenStatus[index].draw = false;
                }

                // Update
                if (!StopUpdating)
                {
                    if (screens[index].IsActive == true)
                    {
                        screenStatus[index].update = true;
                    }
                    else
                    {
                        screenStatus[index].update = false;
                    }
                }
                else
                {
                    screenStatus[index].update = false;
                }

                // Input
                if (!StopInput)
                {
                    if (screens[index].IsActive == true)
                    {
                        screenStatus[index].input = true;
                    }
                    else
                    {
                        screenStatus[index].input = false;
                    }
                }
                else
                {
                    screenStatus[index].input = false;
                }

                // An active screen may block the screens below it.
                if (screens[index].IsActive == true)
                {
                    if (screens[index].StopDraw == true)
                    {
                        StopDrawing = true;
                    }

                    if (screens[index].StopUpdate == true)
                    {
                        StopUpdating = true;
                    }

                    if (screens[index].StopInput == true)
                    {
                        StopInput = true;
                    }
                }
            }

            // Back to ascending, which Update and Draw rely on to go bottom to top so higher
            // orders draw last.
            screenOrder.Sort();
        }
    }
}
