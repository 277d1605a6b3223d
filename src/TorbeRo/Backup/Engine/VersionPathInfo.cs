/*
 * Gathers the fields of one stored version that a connection needs to build its storage path. It
 * also picks PackMode from the version: File by default, Differential when a differential parent
 * is given, and BlockLevel when a block-level revision is set.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// What a connection needs to build the storage path of one version.
    /// </summary>
    public class VersionPathInfo
    {
        /// <summary>
        /// Path-only form: Name starts equal to the history path and PackMode is File.
        /// </summary>
        public VersionPathInfo(string historyPath)
        {
            HistoryPath = historyPath;
            Name = historyPath;
            PackMode = UploadOptions.File;
        }

        public VersionPathInfo(FileVersion version, string encryptionPassword, FileVersion differentialParent)
            : this(version.HistoryPath)
        {
            EncryptionPassword = encryptionPassword;
            ModifyDateUTC = version.ModifyDateUTC;
            IsUseFileNameIV = version.FileNameIV != null;
            FileNameIV = version.FileNameIV;
            // A differential version without a parent falls to the else branch and is described
            // like a full one, with its own file type, cloud path and MD5.
            if (version.IsDifferential && differentialParent != null)
            {
                DifferentialParentModifyDateUTC = differentialParent.ModifyDateUTC;
                PackMode = UploadOptions.Differential;
            }
            else
            {
                IsSimple = version.isSimple;
                FileType = version.FileType;
                DatabaseCloudPath = version.CloudPath;
                MD5 = version.MD5;
            }
            // Checked last, so a block-level revision overrides Differential; for example, a
            // differential version with revision 3 ends with PackMode BlockLevel.
            if (version.BlockLevelRevision.HasValue)
            {
                BlockLevelRevision = version.BlockLevelRevision.Value;
                PackMode = UploadOptions.BlockLevel;
            }
        }

        public string HistoryPath { get; private set; }

        public string Name { get; set; }

        public string EncryptionPassword { get; private set; }

        public DateTime ModifyDateUTC { get; set; }

        public bool IsUseFileNameIV { get; set; }

        public byte[] FileNameIV { get; set; }

        public DateTime DifferentialParentModifyDateUTC { get; set; }

        public UploadOptions PackMode { get; set; }

        public bool IsSimple { get; set; }

        public int FileType { get; set; }

        public string DatabaseCloudPath { get; set; }

        public string MD5 { get; set; }

        public long BlockLevelRevision { get; set; }
    }
}
