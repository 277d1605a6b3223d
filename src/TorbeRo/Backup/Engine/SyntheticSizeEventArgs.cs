/*
 * Event data carrying a single size, a long set once at construction.
 */
namespace TorbeRo.Backup.Engine
{
    public class SyntheticSizeEventArgs : System.EventArgs
    {
        public SyntheticSizeEventArgs(long size)
        {
            Size = size;
        }

        public long Size { get; private set; }
    }
}
