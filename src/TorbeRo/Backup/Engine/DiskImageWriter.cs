using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Writes a disk as a flat (fixed size) image file: the same writing as the builder's, under
    /// the flat file name the caller gives.
    /// </summary>
    public class DiskImageWriter : BuilderDiskImage
    {
        public DiskImageWriter(GenericDiskAdapterType adapterType, IDiskContent source, string destinationPath, string fileName, string formatName, string variantName)
            : base(adapterType, source, destinationPath, fileName, formatName, variantName)
        {
        }
    }
}
