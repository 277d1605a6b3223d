/*
 * Error for a failed restore, with or without a message; subclasses name specific causes.
 */
namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>A restore failed.</summary>
    public class RestoreError : BaseError
    {
        public RestoreError()
        {
        }

        public RestoreError(string message)
            : base(message)
        {
        }
    }
}
