// Stand-in for writing a restored disk onto a physical disk: the disk is the image file of the given number in the disk folder.
using System.IO;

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
                source.Content.CopyTo(disk);
            }
        }
    }
}
