/*
 * Holds the display state of one file in progress: its two names, size, percent done and operation
 * status.
 */
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine.Status
{
    public class FileInProgressStatus
    {
        public string DisplayName { get; set; }

        public string FiniName { get; set; }

        public long Size { get; set; }

        /// <summary>Percent done.</summary>
        public int Progress { get; set; }

        public OperationStatus FiniStatus { get; set; }
    }
}
