/*
 * Exception with an empty constructor and a message constructor, and no state of its own.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class MissedBackupException : Exception
    {
        public MissedBackupException()
        {
        }

        public MissedBackupException(string message)
            : base(message)
        {
        }
    }
}
