using DiscUtils;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Target of a restore to a virtual disk file.
    /// </summary>
    public class VirtualDiskRestoreSettings
    {
        public VirtualDiskFileFormat DiskImageFileFormat { get; set; }

        public GenericDiskAdapterType GenericDiskAdapterType { get; set; }
    }
}
