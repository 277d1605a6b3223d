// Stand-in for Oracle RMAN: backs up, restores and purges the database kept as the folder of data files EngineSettings.OracleFolder names; backup sets go to the plan's account (the settings' Storage), each file a version stored at the set's time beside the set's description (backupset.xml), compressed and encrypted as the plan asks; a restore reads them with its password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    public class OracleBackupEngine
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(BackupSet));

        /// <summary>
        /// Full and level 0 take every data file; a differential the files changed since the last full
        /// or level 0 backup, a level 1 (the log switch) those changed since the last backup.
        /// </summary>
        public OracleBackupResult StartBackup(OracleDatabaseSettings settings, OracleBackupOptions options,
            OperationContext context, RunCancelToken cancel)
        {
            List<BackupSet> sets = ReadSets(settings);
            BackupSet parent = options.OracleBackupType == OracleBackupType.DIFFERENTIAL ? sets.LastOrDefault(IsBase)
                : options.OracleBackupType == OracleBackupType.LV1 ? sets.LastOrDefault() : null;
            var set = new BackupSet { CreatedUtc = DateTime.UtcNow, Type = options.OracleBackupType, Tag = options.Tag };
            string[] files = Directory.GetFiles(EngineSettings.Instance.OracleFolder);
            long total = files.Sum(f => new FileInfo(f).Length), done = 0, stored = 0;
            foreach (string file in files)
            {
                var piece = new Piece { Name = Path.GetFileName(file), Hash = Hash(file) };
                long length = new FileInfo(file).Length;
                if (parent == null || !parent.Files.Any(p => p.Name == piece.Name && p.Hash == piece.Hash))
                {
                    piece.CloudPath = settings.Storage.StoreVersion(file, PathOf(settings, piece.Name), set.CreatedUtc);
                    stored += length;
                }
                done += length;
                set.Files.Add(piece);
                context.UploadFileProgress?.Invoke(new ProgressInfo(done, total, stored, set.Files.Count(p => p.CloudPath != null), files.Length));
            }
            string description = Path.GetTempFileName();
            using (Stream stream = File.Create(description))
            {
                Serializer.Serialize(stream, set);
            }
            settings.Storage.StoreVersion(description, PathOf(settings, "backupset.xml"), set.CreatedUtc);
            File.Delete(description);
            return new OracleBackupResult(OracleProcessStatus.Complete);
        }

        /// <summary>Deletes the backups the database's own retention policy (redundancy 1) marks obsolete: those before the newest full or level 0 backup.</summary>
        public void StartDeleteObsolete(OracleDatabaseSettings settings, DeleteObsoleteProcess policy, RunCancelToken cancel)
        {
            List<BackupSet> sets = ReadSets(settings);
            foreach (BackupSet set in sets.Take(sets.FindLastIndex(IsBase)))
            {
                foreach (Piece piece in set.Files.Where(p => p.CloudPath != null))
                {
                    settings.Storage.DeleteStoredVersion(piece.CloudPath);
                }
                settings.Storage.DeleteStoredVersion(set.CloudPath);
            }
        }

        /// <summary>
        /// Puts back the data files of the newest full or level 0 backup made at or before the point
        /// in time; a recovery then applies the later backups up to that time.
        /// </summary>
        public void Restore(OracleDatabaseSettings settings, OracleRestoreStatus restore, RunCancelToken cancel)
        {
            AdvancedOptions.Instance.DecryptionPassword = restore.Password;
            List<BackupSet> sets = ReadSets(settings).Where(s => s.CreatedUtc <= restore.PointInTime.ToUniversalTime()).ToList();
            int start = sets.FindLastIndex(IsBase);
            if (start < 0)
            {
                throw new InvalidOperationException("No full or level 0 Oracle backup at or before " + restore.PointInTime);
            }
            sets = sets.Skip(start).Take(restore.RestoreType == OracleRestoreType.Recovery ? sets.Count : 1).ToList();
            foreach (Piece piece in sets.Last().Files)
            {
                Piece copy = sets.SelectMany(s => s.Files).Last(p => p.CloudPath != null && p.Name == piece.Name && p.Hash == piece.Hash);
                using (Stream source = settings.Storage.OpenStoredVersion(copy.CloudPath))
                using (Stream target = File.Create(Path.Combine(EngineSettings.Instance.OracleFolder, piece.Name)))
                {
                    source.CopyTo(target);
                }
            }
        }

        private static bool IsBase(BackupSet set)
        {
            return set.Type == OracleBackupType.FULL || set.Type == OracleBackupType.LV0_INCREMENTAL;
        }

        private static string PathOf(OracleDatabaseSettings settings, string name)
        {
            return "/Oracle/" + settings.InstanceName + "/" + name;
        }

        private static string Hash(string file)
        {
            using (var sha = SHA1.Create())
            using (Stream stream = File.OpenRead(file))
            {
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }

        /// <summary>The stored backup sets of the database, oldest first.</summary>
        private static List<BackupSet> ReadSets(OracleDatabaseSettings settings)
        {
            string history = PathOf(settings, "backupset.xml");
            string folder = settings.Storage.GetCloudDestinationFolder(history);
            var sets = new List<BackupSet>();
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
            {
                string cloudPath = history + "/" + Path.GetFileName(file);
                using (Stream stream = settings.Storage.OpenStoredVersion(cloudPath))
                {
                    var set = (BackupSet)Serializer.Deserialize(stream);
                    set.CloudPath = cloudPath;
                    sets.Add(set);
                }
            }
            return sets.OrderBy(s => s.CreatedUtc).ToList();
        }

        /// <summary>The description of one backup set: its data files with their SHA-1, and where the set stored those it holds.</summary>
        public class BackupSet
        {
            public DateTime CreatedUtc;
            public OracleBackupType Type;
            public string Tag;
            public List<Piece> Files = new List<Piece>();

            [XmlIgnore]
            public string CloudPath;
        }

        public class Piece
        {
            public string Name;
            public string Hash;
            public string CloudPath;
        }
    }
}
