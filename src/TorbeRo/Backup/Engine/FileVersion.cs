/*
 * One file version as the history database stores it. HistoryDatabase.AddVersion writes it and
 * sets DBId, ReadVersions fills it back from the columns it reads, and FileVersionRecord wraps it.
 * Properties without a column stay at their defaults after a read.
 */
using System;
using TorbeRo.Backup.Engine.PlanHistory;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A version row of the history database.
    /// </summary>
    public class FileVersion : TorbeRo.Backup.Engine.Status.IBackupVersion
    {
        public FileVersion()
        {
        }

        public FileVersion(File file, DateTime modifyDateUtc, long compressedSize)
        {
            File = file;
            // A null file leaves HistoryPath null; AddVersion keys the file row on HistoryPath.
            HistoryPath = file == null ? null : file.HistoryPath;
            ModifyDateUTC = modifyDateUtc;
            CompressedSize = compressedSize;
        }

        public File File { get; set; }

        public long DBId { get; set; }

        public string HistoryPath { get; set; }

        public DateTime ModifyDateUTC { get; set; }

        /// <summary>When the version was stored.</summary>
        public DateTime BackupDateUTC { get; set; }

        public long CompressedSize { get; set; }

        public long? OriginalSize { get; set; }

        public string CloudPath { get; set; }

        public string MD5 { get; set; }

        public byte[] FileNameIV { get; set; }

        public int FileType { get; set; }

        public bool isSimple { get; set; }

        public bool IsBroken { get; set; }

        public BrokenType Broken { get; set; }

        public bool IsDifferential { get; set; }

        public long? DBDifferentialParentID { get; set; }

        public FileVersion DifferentialParent { get; set; }

        public int? DifferentialPageSize { get; set; }

        public bool IsBlockLevel2 { get; set; }

        /// <summary>
        /// Null for a version not stored block level, true for a full block-level version, false
        /// for changed blocks only; kept in the block_level column.
        /// </summary>
        public bool? IsBlockLevelFullVersion { get; set; }

        public long? BlockLevelRevision { get; set; }

        public double? Entropy { get; set; }

        public bool IsRansomwareEncrypted { get; set; }

        /// <summary>The version's history-database id, as the previous version of a new one.</summary>
        public long? GetID()
        {
            // Never null: an unsaved version gives 0, because DBId stays 0 until AddVersion sets
            // it.
            return DBId;
        }
    }
}
