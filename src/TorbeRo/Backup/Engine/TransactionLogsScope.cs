using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The upload session of an Exchange run; tells its listeners when a backup transaction
    /// completed, so the writer components can be marked complete.
    /// </summary>
    public class TransactionLogsScope : UploadQueue
    {
        private EventHandler completed;

        public TransactionLogsScope(Guid planId, HistoryDatabase counter, PlanStatus status)
            : base(planId, counter, status)
        {
        }

        public void AddCompletedHandler(EventHandler handler)
        {
            completed += handler;
        }

        public void RemoveCompletedHandler(EventHandler handler)
        {
            completed -= handler;
        }

        public override void CompleteBackup()
        {
            base.CompleteBackup();
            OnCompleted();
        }

        protected void OnCompleted()
        {
            EventHandler handler = completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
