using DiscUtils;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Disk content read from a stream (a stored virtual machine disk) with its geometry.
    /// </summary>
    public class DiskContentStream : IDiskContent
    {
        public DiskContentStream(SparseStream content, string name, Geometry? geometry, CacheControlMode cacheControl)
        {
            Content = content;
            Name = name;
            Geometry = geometry;
            CacheControl = cacheControl;
        }

        public SparseStream Content { get; private set; }

        public string Name { get; private set; }

        public Geometry? Geometry { get; private set; }

        public CacheControlMode CacheControl { get; private set; }
    }
}
