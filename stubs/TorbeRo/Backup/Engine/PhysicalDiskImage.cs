// Stand-in for writing a restored disk onto a physical disk: the disk is the image file of the given number in the disk folder; the content's extents (the boot record and the restored volumes) are written at their offsets, the rest of the disk is left as it was.
using System.IO;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine
{
    public class PhysicalDiskImage : IDiskImageSource
    {
        private readonly IDiskContent source;
        private readonly uint diskNumber;
        private readonly bool resetControllerConfig;

        public PhysicalDiskImage(IDiskContent source, uint diskNumber, bool resetControllerConfig)
        {
            this.source = source;
            this.diskNumber = diskNumber;
            this.resetControllerConfig = resetControllerConfig;
        }

        public override void Write(Stream target)
        {
            using (var disk = new FileStream(DiskInfoProvider.ImagePath(diskNumber), FileMode.Open, FileAccess.ReadWrite))
            {
                SparseStream content = source.Content;
                foreach (StreamExtent extent in content.Extents)
                {
                    disk.Position = extent.Start;
                    new SubStream(content, extent.Start, extent.Length).CopyTo(disk);
                }
            }
        }
    }
}
