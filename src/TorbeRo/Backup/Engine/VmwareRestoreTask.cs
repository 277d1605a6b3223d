using System.IO;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Copies one restored disk into a disk of the target VMware machine (the stream).
    /// </summary>
    public class VmwareRestoreTask : IDiskImageSource
    {
        public VmwareRestoreTask(DiskRestoreAdapter source, Stream target, bool closeTarget)
        {
            Source = source;
            Target = target;
            CloseTarget = closeTarget;
        }

        public DiskRestoreAdapter Source { get; private set; }

        public Stream Target { get; private set; }

        public bool CloseTarget { get; private set; }
    }
}
