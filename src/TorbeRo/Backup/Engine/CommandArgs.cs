/*
 * Immutable event data for a storage command: the item it concerns, its command type, and the task
 * list kept as the reference passed in.
 */
using System;
using System.Collections;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A storage command (copy, delete...) with the tasks it covers.</summary>
    public class CommandArgs : EventArgs
    {
        public CommandArgs(BackupItem item, CommandType commandType, IList tasks)
        {
            Item = item;
            CommandType = commandType;
            Tasks = tasks;
        }

        public BackupItem Item { get; private set; }

        public CommandType CommandType { get; private set; }

        public IList Tasks { get; private set; }
    }
}
