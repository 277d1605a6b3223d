/*
 * Oracle backup plan settings: backup tag, compression and encryption algorithm names, server
 * retention choice and server version.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public class OracleDatabaseBackupPlan : BaseBackupPlan
    {
        public string BackupTag { get; set; }

        public string CompressionAlgorithmName { get; set; }

        public string OracleEncryptionAlgorithm { get; set; }

        public bool UseServerRetentionPolicy { get; set; }

        public string ServerVerion { get; set; }
    }
}
