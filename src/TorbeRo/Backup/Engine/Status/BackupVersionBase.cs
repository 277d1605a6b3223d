using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A record of the history database (folder, file entry or version): its id, history path and
    /// the comparer (account history) it was read from.
    /// </summary>
    public class BackupVersionBase
    {
        public BackupVersionBase()
        {
        }

        public BackupVersionBase(HistoryComparer owner)
        {
            Owner = owner;
        }

        public long Id { get; set; }

        public string HistoryPath { get; set; }

        public HistoryComparer Owner { get; set; }

        public long GetId()
        {
            return Id;
        }

        /// <summary>
        /// Last element of the history path.
        /// </summary>
        public string GetName()
        {
            if (string.IsNullOrEmpty(HistoryPath))
            {
                return string.Empty;
            }
            string trimmed = HistoryPath.TrimEnd('\\', '/');
            int index = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            return index < 0 ? trimmed : trimmed.Substring(index + 1);
        }

        public HistoryComparer GetOwner()
        {
            return Owner;
        }

        public HistoryComparer GetStorage()
        {
            return Owner;
        }
    }
}
