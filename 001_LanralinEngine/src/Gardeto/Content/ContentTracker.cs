using System;
using Microsoft.Xna.Framework.Content;

namespace Gardeto.Content
{
    /// <summary>
    /// The game's content manager; it adds the unloading of a single asset.
    /// </summary>
    public class ContentTracker : ContentManager
    {
        public ContentTracker(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Unloads one asset. The name may carry the root directory in front and backslashes; both
        /// are brought to the key that Load used.
        /// </summary>
        public void Unload(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            string root = RootDirectory.Replace('\\', '/') + "/";
            if (key.StartsWith(root))
            {
                key = key.Substring(root.Length);
            }

            UnloadAsset(key);
        }
    }
}
