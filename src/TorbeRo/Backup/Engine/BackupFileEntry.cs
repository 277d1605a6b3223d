using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A file of the history with its stored versions.
    /// </summary>
    public class BackupFileEntry : BackupVersionBase
    {
        public BackupFileEntry()
        {
            Versions = new List<BackupVersion>();
        }

        public BackupFileEntry(HistoryComparer owner, string historyPath)
            : base(owner)
        {
            HistoryPath = historyPath;
            Versions = new List<BackupVersion>();
        }

        public List<BackupVersion> Versions { get; private set; }

        /// <summary>When the source file was found deleted; null while it exists.</summary>
        public DateTime? DeletedDateUTC { get; set; }

        /// <summary>
        /// The latest version.
        /// </summary>
        public BackupVersion GetLatestVersion()
        {
            return Versions.OrderBy(v => v.ModifyDateUTC).LastOrDefault();
        }

        /// <summary>
        /// The newest version modified at or before the given time.
        /// </summary>
        public BackupVersion FindVersion(DateTime pointInTimeUtc)
        {
            return Versions.Where(v => v.ModifyDateUTC <= pointInTimeUtc).OrderBy(v => v.ModifyDateUTC).LastOrDefault();
        }

        public BackupVersion GetVersion()
        {
            return GetLatestVersion();
        }

        public List<BackupVersion> GetVersions()
        {
            return Versions;
        }

        public BackupVersion GetForPointInTime(DateTime pointInTimeUtc)
        {
            return FindVersion(pointInTimeUtc);
        }

        public BackupVersion GetLastBddf(DateTime modifyDateUtc)
        {
            return FindVersion(modifyDateUtc);
        }

        /// <summary>
        /// The versions that share the latest version's modify date (duplicate records).
        /// </summary>
        public IList<BackupVersion> GetDuplicateVersions()
        {
            BackupVersion latest = GetLatestVersion();
            if (latest == null)
            {
                return new List<BackupVersion>();
            }
            return Versions.Where(v => v.ModifyDateUTC == latest.ModifyDateUTC).ToList();
        }
    }
}
