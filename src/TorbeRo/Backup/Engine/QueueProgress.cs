/*
 * Counts a command queue's finished commands and derives its percentage done.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>Counters of a command queue, reported while it runs.</summary>
    public class QueueProgress
    {
        public long TotalCount { get; set; }

        public int SucceededCount { get; set; }

        public int FailedCount { get; set; }

        public string LastOperation { get; set; }

        public double ProgressCalculated
        {
            // 3 succeeded plus 1 failed of 8 gives 50.0; a TotalCount of 0 or less gives 0.
            get { return TotalCount <= 0 ? 0.0 : (SucceededCount + FailedCount) * 100.0 / TotalCount; }
        }
    }
}
