namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The content of a disk to be written somewhere (a disk being restored or a virtual machine
    /// disk), as taken by the disk writers (DiskImageWriter, BuilderDiskImage, PhysicalDiskImage,
    /// GceDiskUpload, DiskSourceEntry).
    /// </summary>
    public interface IDiskContent
    {
        /// <summary>The disk's bytes.</summary>
        DiscUtils.Streams.SparseStream Content { get; }
    }
}
