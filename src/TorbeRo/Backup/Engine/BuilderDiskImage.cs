using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Writes a disk as a virtual disk file built by the format's DiscUtils builder.
    /// </summary>
    public class BuilderDiskImage : IDiskImageSource
    {
        private readonly GenericDiskAdapterType adapterType;
        private readonly IDiskContent source;
        private readonly string destinationPath;
        private readonly string fileName;
        private readonly string formatName;
        private readonly string variantName;

        public BuilderDiskImage(GenericDiskAdapterType adapterType, IDiskContent source, string destinationPath, string fileName, string formatName, string variantName)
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
