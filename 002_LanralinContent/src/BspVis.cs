/*
 * Visibility data: clusterSize bytes per cluster, one bit per tested cluster.
 */
using Microsoft.Xna.Framework;

namespace Lanralin.Content
{
    public struct BspVis
    {
        public int n_clusters;
        public int clusterSize;
        public byte[] data;
    }
}
