using System;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Compares the versions of the local destination with those of the hybrid one.</summary>
    public class HybridFileIndex : FileIndex
    {
        public HybridFileIndex(IBackupFileSettings settings, AccountContext source, AccountContext destination, Guid planId,
            ICancelable cancel)
            : base(settings, source, planId, cancel)
        {
            Destination = destination;
        }

        protected AccountContext Destination { get; private set; }
    }
}
