/*
 * Carries the options of one upload as plain settable properties behind IBackupFileSettings. The
 * constructor presets the filter, empty-folder handling and re-backup date. GetEncryptionSettings
 * bundles the four encryption properties into one object for the code that encrypts.
 */
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The options of one upload: compression, encryption, storage class, VSS use.</summary>
    public class BackupFileSettings : IBackupFileSettings
    {
        public BackupFileSettings()
        {
            // A new filter excludes by mask and starts with no masks, so nothing is filtered out
            // until masks are added.
            BackupFilter = new BackupFileFilter();
            BackupEmptyFolders = true;
            // MinValue is the earliest date there is, so no file's modification time falls before
            // it.
            ReBackupModifiedSinceUTC = DateTime.MinValue;
        }

        public bool UseCompression { get; set; }

        public bool UseEncryption { get; set; }

        public string EncryptionAlgorithm { get; set; }

        public int EncryptionKeySize { get; set; }

        public string EncryptionPassword { get; set; }

        public bool IsSimple { get; set; }

        public bool UseDifferentialUpload { get; set; }

        public bool UseVSSForDifferentialUpload { get; set; }

        public bool UseBlockLevelUpload { get; set; }

        public bool UseFastNtfsScan { get; set; }

        public DateTime ReBackupModifiedSinceUTC { get; set; }

        public bool AlwaysUseVSS { get; set; }

        public bool UseVSSFullMode { get; set; }

        public Guid VSSProviderID { get; set; }

        public bool UseServerSideEncryption { get; set; }

        public string SSEKMSKeyID { get; set; }

        public string StorageClass { get; set; }

        public bool UseAzureCool { get; set; }

        public bool UseAzureArchive { get; set; }

        public bool UseS3Acceleration { get; set; }

        public ImportBackupPlanInfo ImportSettings { get; set; }

        public bool ForceFullApplyDiffSizeCondition { get; set; }

        public long ForceFullDiffSizeCondition { get; set; }

        /// <summary>
        /// The setter is private, so this filter object is kept for the life of the settings;
        /// callers change its FilterType and Masks in place.
        /// </summary>
        public BackupFileFilter BackupFilter { get; private set; }

        /// <summary>
        /// True unless a caller turns it off.
        /// </summary>
        public bool BackupEmptyFolders { get; set; }

        public EncryptionSettings GetEncryptionSettings()
        {
            // A new object on each call, filled from the property values at that moment; later
            // changes to these properties do not reach an object already returned.
            return new EncryptionSettings
            {
                Enabled = UseEncryption,
                Algorithm = EncryptionAlgorithm,
                KeySize = EncryptionKeySize,
                Password = EncryptionPassword
            };
        }
    }
}
