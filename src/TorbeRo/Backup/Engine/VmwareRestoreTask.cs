using System.IO;
using DiscUtils.Streams;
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

        /// <summary>Writes the restored disk into the machine's disk (Target), which it closes when asked.</summary>
        public override void Write(Stream target)
        {
            SparseStream content = Source.Content;
            content.Position = 0;
            SparseStream.Pump(content, Target);
            if (CloseTarget)
            {
                Target.Dispose();
            }
        }
    }
}
