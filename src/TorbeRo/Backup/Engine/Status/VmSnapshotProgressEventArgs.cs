using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Progress of a machine snapshot on the host; GetDescription() is the text shown as the plan status.
    /// </summary>
    public class VmSnapshotProgressEventArgs : EventArgs
    {
        private readonly string description;

        public VmSnapshotProgressEventArgs(string description)
        {
            this.description = description;
        }

        public string GetDescription()
        {
            return description;
        }
    }
}
