using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The database recovery model does not allow the requested backup type.</summary>
    public class InvalidRecoveryModelException : Exception
    {
        public InvalidRecoveryModelException()
        {
        }

        public InvalidRecoveryModelException(string message)
            : base(message)
        {
        }

        public InvalidRecoveryModelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
