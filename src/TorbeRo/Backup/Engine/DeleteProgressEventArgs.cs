/*
 * Event data holding the backup item a delete progress event concerns; A() returns that item
 * unchanged.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class DeleteProgressEventArgs : EventArgs
    {
        private readonly BackupItem item;

        public DeleteProgressEventArgs(BackupItem item)
        {
            this.item = item;
        }

        public BackupItem A()
        {
            return item;
        }
    }
}
