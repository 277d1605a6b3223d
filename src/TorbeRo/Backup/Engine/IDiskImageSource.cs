using System;
using System.IO;
using DiscUtils.Streams;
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
        /// <summary>Writes the disk or volume to its destination, or to <paramref name="target"/> when it has none of its own.</summary>
        public virtual void Write(Stream target)
        {
            throw new NotImplementedException();
        }

        /// <summary>The restored volume's bytes, for a copy onto a volume.</summary>
        public static IDiskImageSource FromVolume(object restoreVolume)
        {
            return new VolumeSource { Stream = ((RestoreDisk.RestoreVolume)restoreVolume).Stream };
        }

        private class VolumeSource : IDiskImageSource
        {
            public SparseStream Stream;

            public override void Write(Stream target)
            {
                Stream.Position = 0;
                Stream.CopyTo(target);
            }
        }
    }
}
