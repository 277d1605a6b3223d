/*
 * Settings of one Oracle backup as plain read/write properties: a tag, optional compression and
 * encryption with their algorithm names and password, and the kinds of backup, archive log and
 * device.
 */
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>What one Oracle engine backup makes and how.</summary>
    public class OracleBackupOptions
    {
        public string Tag { get; set; }

        public bool UseCompression { get; set; }

        public string CompressionAlgorithmName { get; set; }

        public bool UseEncryption { get; set; }

        public string EncryptionPassword { get; set; }

        public string EncryptionAlgorithm { get; set; }

        public OracleBackupType OracleBackupType { get; set; }

        /// <summary>
        /// Left unset, these two read AllLogs and DefaultDevice, their only values.
        /// </summary>
        public OracleTypeArchiveLog OracleArchiveType { get; set; }

        public OracleDeviceType DeviceType { get; set; }
    }
}
