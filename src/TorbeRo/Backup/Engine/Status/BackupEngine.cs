using System;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The file index of a plain (non-archive) backup, read from the account's history.</summary>
    public class BackupEngine : FileIndex
    {
        public BackupEngine(IBackupFileSettings settings, AccountContext context, Guid planId, ICancelable cancel)
            : base(settings, context, planId, cancel)
        {
        }
    }
}
