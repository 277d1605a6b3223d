using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Percentage an operation reports through its CancellationState.</summary>
    public class OperationProgressEventArgs : EventArgs
    {
        public OperationProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }
}
