using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>A cancel flag that also carries the progress of the operation it cancels.</summary>
    public class CancellationState : CancelableState
    {
        private event EventHandler<OperationProgressEventArgs> ProgressChanged;

        public void AddProgressHandler(EventHandler<OperationProgressEventArgs> handler)
        {
            ProgressChanged += handler;
        }

        /// <summary>Called by the operation to report its percentage.</summary>
        public void ReportProgress(int progress)
        {
            EventHandler<OperationProgressEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new OperationProgressEventArgs(progress));
            }
        }
    }
}
