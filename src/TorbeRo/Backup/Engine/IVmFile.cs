using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A file of a stored ESXi snapshot's file tree.
    /// </summary>
    public interface IVmFile
    {
        string Name { get; }

        /// <summary>The stored disk data of this file at the given time, or null when there is none.</summary>
        VimVmFile ResolveDiskFile(DateTime pointInTimeUtc);
    }
}
