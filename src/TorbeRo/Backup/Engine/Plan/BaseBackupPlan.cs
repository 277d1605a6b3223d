using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// A backup plan. Its own retention settings make it a RetentionPolicy; GetRetentionPolicy
    /// returns the plan itself unless it points at the default settings.
    /// </summary>
    public class BaseBackupPlan : BasePlan, RetentionPolicy, IBackupFileSettings
    {
        public BaseBackupPlan()
        {
            Jobs = new List<GFSJob>();
        }

        public string HybridID { get; set; }

        public bool UseCompression { get; set; }

        public int EncryptionKeySize { get; set; }

        public string EncryptionAlgorithm { get; set; }

        public string StorageClass { get; set; }

        public bool UseServerSideEncryption { get; set; }

        public string SSEKMSKeyID { get; set; }

        public bool UseS3Acceleration { get; set; }

        public bool UseAzureArchive { get; set; }

        public bool UseAzureCool { get; set; }

        public bool UseRansomwareDetection { get; set; }

        public ImportBackupPlanInfo ImportSettings { get; set; }

        public bool IsGFS { get; set; }

        public List<GFSJob> Jobs { get; set; }

        public DateTime ReBackupModifiedSinceUTC { get; set; }

        public bool UseBlockLevelUpload { get; set; }

        public bool RetentionUseDefaultSettings { get; set; }

        public bool RetentionDeleteLastVersion { get; set; }

        [XmlIgnore]
        public TimeSpan RetentionDelay { get; set; }

        /// <summary>The plan file's form of the TimeSpan above (xs:duration, e.g. PT30M): XmlSerializer reads no TimeSpan.</summary>
        [XmlElement("RetentionDelay")]
        public string RetentionDelayValue { get { return XmlConvert.ToString(RetentionDelay); } set { RetentionDelay = XmlConvert.ToTimeSpan(value); } }

        [XmlIgnore]
        public TimeSpan RetentionTime { get; set; }

        [XmlElement("RetentionTime")]
        public string RetentionTimeValue { get { return XmlConvert.ToString(RetentionTime); } set { RetentionTime = XmlConvert.ToTimeSpan(value); } }

        public int RetentionNumberOfVersions { get; set; }

        /// <summary>
        /// Days before deleted files are purged; none when the plan uses the default settings.
        /// </summary>
        public int ActualRetentionDelay
        {
            get { return RetentionUseDefaultSettings ? 0 : (int)RetentionDelay.TotalDays; }
        }

        public override bool IsHybrid()
        {
            return !string.IsNullOrEmpty(HybridID);
        }

        public EncryptionSettings GetEncryptionSettings()
        {
            return new EncryptionSettings
            {
                Enabled = UseEncryption,
                Algorithm = EncryptionAlgorithm,
                KeySize = EncryptionKeySize,
                Password = EncryptionPassword
            };
        }

        public RetentionPolicy GetRetentionPolicy()
        {
            return this;
        }

        /// <summary>
        /// Name of the plan's archive set on the storage: the plan id, so renaming a plan keeps its archives.
        /// </summary>
        public string GetBunchName()
        {
            return ID.ToString("D");
        }

        public string GetImportStatusDescription()
        {
            if (ImportSettings == null)
            {
                return string.Empty;
            }
            return string.Format("{0} {1}", ImportSettings.ImportType, ImportSettings.ImportBackupPlanStatus);
        }
    }
}
