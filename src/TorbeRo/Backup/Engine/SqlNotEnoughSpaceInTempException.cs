using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The temporary folder has no room for the database backup file.</summary>
    public class SqlNotEnoughSpaceInTempException : Exception
    {
        public SqlNotEnoughSpaceInTempException()
        {
        }

        public SqlNotEnoughSpaceInTempException(string message)
            : base(message)
        {
        }

        public SqlNotEnoughSpaceInTempException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
