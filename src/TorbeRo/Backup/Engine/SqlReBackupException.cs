using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A differential or log backup cannot be made on the known base; the database must be backed up in full.</summary>
    public class SqlReBackupException : Exception
    {
        public SqlReBackupException()
        {
        }

        public SqlReBackupException(string message)
            : base(message)
        {
        }

        public SqlReBackupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
