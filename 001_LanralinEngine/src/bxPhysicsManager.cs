/*
 * Declares a physics manager whose constructor takes no action.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Lanralin.Engine
{
    public class bxPhysicsManager
    {
        public bxPhysicsManager()
        {

        }
    }
}
