using System.IO;
using DiscUtils;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Writes a disk as a virtual disk file of the format (a DiscUtils disk type and variant),
    /// named after the file name with the format's extension.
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

        public override void Write(Stream target)
        {
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            SparseStream content = source.Content;
            string path = Path.Combine(destinationPath, fileName + "." + formatName.ToLowerInvariant());
            using (VirtualDisk disk = VirtualDisk.CreateDisk(formatName, variantName, path, content.Length, null, null))
            {
                SparseStream.Pump(content, disk.Content);
            }
        }
    }
}
