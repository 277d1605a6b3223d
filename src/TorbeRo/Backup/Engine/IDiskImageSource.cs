using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A disk or volume copy that a DiskUploadTask or VolumeCopyItem runs. An abstract class
    /// rather than an interface: callers use the static FromVolume, which .NET Framework does not
    /// allow on an interface.
    /// </summary>
    public abstract class IDiskImageSource
    {
        public static IDiskImageSource FromVolume(object restoreVolume)
        {
            throw new NotImplementedException();
        }
    }
}
