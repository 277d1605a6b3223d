using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Writes a disk as a flat image file (raw data file plus the format's descriptor).
    /// </summary>
    public class DiskImageWriter : IDiskImageSource
    {
        private readonly GenericDiskAdapterType adapterType;
        private readonly IDiskContent source;
        private readonly string destinationPath;
        private readonly string fileName;
        private readonly string formatName;
        private readonly string variantName;

        public DiskImageWriter(GenericDiskAdapterType adapterType, IDiskContent source, string destinationPath, string fileName, string formatName, string variantName)
        {
            this.adapterType = adapterType;
            this.source = source;
            this.destinationPath = destinationPath;
            this.fileName = fileName;
            this.formatName = formatName;
            this.variantName = variantName;
        }
    }
}
