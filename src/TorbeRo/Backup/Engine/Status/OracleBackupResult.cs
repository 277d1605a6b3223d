/*
 * Holds the status of one Oracle backup, set once in the constructor; GetStatus returns it and
 * nothing can change it afterwards.
 */
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The outcome of one Oracle engine backup.</summary>
    public class OracleBackupResult
    {
        private readonly OracleProcessStatus status;

        public OracleBackupResult(OracleProcessStatus status)
        {
            this.status = status;
        }

        public OracleProcessStatus GetStatus()
        {
            return status;
        }
    }
}
