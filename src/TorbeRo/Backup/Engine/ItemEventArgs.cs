/*
 * Event data carrying one BackupItem, fixed at construction; GetItem returns the same value as the
 * Item property.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(BackupItem item)
        {
            Item = item;
        }

        public BackupItem Item { get; private set; }

        public BackupItem GetItem()
        {
            return Item;
        }
    }
}
