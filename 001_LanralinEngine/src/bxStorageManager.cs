/*
 * Declares a storage manager whose constructor takes no action.
 */
namespace Lanralin.Engine
{
    public class bxStorageManager
    {
        public bxStorageManager()
        {
        }
    }
}
