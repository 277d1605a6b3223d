using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The database is in a state (offline, restoring...) that allows no backup.</summary>
    public class InvalidDatabaseStateException : Exception
    {
        public InvalidDatabaseStateException()
        {
        }

        public InvalidDatabaseStateException(string message)
            : base(message)
        {
        }

        public InvalidDatabaseStateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
