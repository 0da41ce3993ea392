/*
 * Header data: a magic tag, a version, and one offset/length entry per lump.
 */
namespace Lanralin.Content
{
    public struct BspHeader
    {
        public string magic;
        public int version;
        public BspIndex[] index;
    }

    public struct BspIndex
    {
        public int offset;
        public int length;
    }
}
