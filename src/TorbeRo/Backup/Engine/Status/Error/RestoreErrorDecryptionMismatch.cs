using System;

namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>
    /// Thrown when restored data does not decrypt with the plan's key; the restore engines catch
    /// it and end with RestoreErrorInvalidPassword.
    /// </summary>
    public class RestoreErrorDecryptionMismatch : Exception
    {
        public RestoreErrorDecryptionMismatch(string message)
            : base(message)
        {
        }
    }
}
