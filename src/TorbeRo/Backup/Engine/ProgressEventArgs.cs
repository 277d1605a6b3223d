using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Raised when a queued item made progress or finished.</summary>
    public class ProgressEventArgs : EventArgs
    {
        private readonly BackupItem _item;

        public ProgressEventArgs(BackupItem item)
        {
            _item = item;
        }

        public BackupItem GetItem()
        {
            return _item;
        }
    }
}
