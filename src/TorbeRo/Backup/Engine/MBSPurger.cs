using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the stored files a retention pass deletes.
    /// </summary>
    internal class MBSPurger : IBackupRequest
    {
        private readonly RetentionPolicy policy;
        private readonly HistoryDatabase counter;
        private readonly HistoryComparer transfer;
        private readonly EngineErrorTracker errorTracker;

        public MBSPurger(RetentionPolicy policy, HistoryDatabase counter, HistoryComparer transfer, EngineErrorTracker errorTracker)
        {
            this.policy = policy;
            this.counter = counter;
            this.transfer = transfer;
            this.errorTracker = errorTracker;
        }

        /// <summary>The stored versions the plan's retention settings let go (as for files).</summary>
        protected override void Run()
        {
            var task = new RetentionTask(policy as SettingsBase, transfer, null);
            task.SetCancelable(CancelToken);
            BackupHistoryFiles.AddRange(task.GetDeleteItems());
        }
    }
}
