/*
 * Wraps a history-database FileVersion as a BackupVersion, copying its fields once at
 * construction. Later changes to the row object do not reach the copied properties, while Record,
 * FileVersion, ToFileVersion and GetFileVersion all return that same object.
 */
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A version read from the history database, keeping its database row.
    /// </summary>
    public class FileVersionRecord : BackupVersion
    {
        public FileVersionRecord(HistoryComparer owner, FileVersion record)
            : base(owner)
        {
            Record = record;
            Id = record.DBId;
            HistoryPath = record.HistoryPath;
            ModifyDateUTC = record.ModifyDateUTC;
            BackupDateUTC = record.BackupDateUTC;
            CompressedSize = record.CompressedSize;
            OriginalSize = record.OriginalSize;
            IsDifferential = record.IsDifferential;
            CloudPath = record.CloudPath;
            IsBlockLevelFullVersion = record.IsBlockLevelFullVersion;
            // Any non-null block-level value, full or changed blocks, marks the version as block
            // level.
            IsBlockLevel2 = record.IsBlockLevelFullVersion.HasValue;
        }

        public FileVersion Record { get; private set; }

        public FileVersion FileVersion
        {
            get { return Record; }
        }

        public FileVersion ToFileVersion()
        {
            return Record;
        }

        public FileVersion GetFileVersion()
        {
            return Record;
        }
    }
}
