using System;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The file index of the second (hybrid) destination of a plan.</summary>
    public class HybridBackupEngine : BackupEngine
    {
        public HybridBackupEngine(IBackupFileSettings settings, AccountContext context, Guid planId, ICancelable cancel)
            : base(settings, context, planId, cancel)
        {
        }
    }
}
