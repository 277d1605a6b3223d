using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One batched delete: the storage keys of several delete items removed in a single request
    /// where the connection supports it. The storage request belongs to the storage design.
    /// </summary>
    public class MultiDeleteItem : BackupItem
    {
        public MultiDeleteItem(List<FileRestoreTask> tasks, List<BackupItem> items, BaseConnection connection)
            : base(connection)
        {
            Tasks = tasks;
            Items = items;
        }

        public List<FileRestoreTask> Tasks { get; private set; }

        public List<BackupItem> Items { get; private set; }

        /// <summary>The type of the batched items (all of one kind), for logs and counters.</summary>
        public Type ItemType { get; private set; }

        public void SetItemType(Type type)
        {
            ItemType = type;
        }

        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
