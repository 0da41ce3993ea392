/*
 * Base for post-process steps; Process does nothing unless a subclass overrides it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public class bxPostProcess
    {
        public virtual void Process() { }
    }
}
