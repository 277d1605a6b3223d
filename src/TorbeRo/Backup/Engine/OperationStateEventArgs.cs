/*
 * Event data that pairs a backup item with its operation status; the constructor sets both once
 * and they are read-only afterward.
 */
using System;
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine
{
    public class OperationStateEventArgs : EventArgs
    {
        public OperationStateEventArgs(BackupItem item, OperationStatus status)
        {
            Item = item;
            Status = status;
        }

        public BackupItem Item { get; private set; }

        public OperationStatus Status { get; private set; }
    }
}
