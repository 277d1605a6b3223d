using System;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Restores one stored version to a local file, following the queue's overwrite options: an
    /// existing file is skipped (SkipExistingFiles), kept when it is not older than the version
    /// (OnlyNewFiles), renamed first (RenameExistingFilesBeforeOverride) or overwritten. A block-level
    /// version is rebuilt from its chain of stored blocks. The file gets the version's modify time.
    /// </summary>
    public class FileRestoreItem : BackupItem
    {
        private readonly BlockLevelUploader queue;

        public FileRestoreItem(BlockLevelUploader queue, BackupVersion version, string target)
            : base(queue.Connection)
        {
            this.queue = queue;
            Version = version;
            Name = target;
            HistoryPath = version.HistoryPath;
            FileSize = version.OriginalSize ?? version.CompressedSize;
            BackupTime = version.ModifyDateUTC;
        }

        public BackupVersion Version { get; private set; }

        /// <summary>True when an existing file was left as it was.</summary>
        public bool Skipped { get; private set; }

        public override void Execute()
        {
            if (System.IO.File.Exists(Name))
            {
                if (queue.SkipExistingFiles
                    || (queue.OnlyNewFiles && System.IO.File.GetLastWriteTimeUtc(Name) >= Version.ModifyDateUTC))
                {
                    Skipped = true;
                    Complete(OperationStatus.Skipped);
                    return;
                }
                if (queue.RenameExistingFilesBeforeOverride)
                {
                    System.IO.File.Move(Name, FreeName(Name));
                }
            }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Name));
            var session = (StoredFile)Version.OpenSession();
            session.Open(null);
            using (Stream source = session.GetStream(null))
            using (Stream target = System.IO.File.Create(Name + ".part"))
            {
                if (Version.IsBlockLevel2)
                {
                    new BlockLevelDownload(null, null, HistoryPath, target, null, Version).Execute();
                }
                else
                {
                    source.CopyTo(target);
                }
            }
            System.IO.File.Delete(Name);
            System.IO.File.Move(Name + ".part", Name);
            System.IO.File.SetLastWriteTimeUtc(Name, Version.ModifyDateUTC);
            Complete(OperationStatus.Done);
        }

        /// <summary>The first of "name (1).ext", "name (2).ext", ... that does not exist.</summary>
        private static string FreeName(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            string extension = System.IO.Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string candidate = System.IO.Path.Combine(folder, name + " (" + i + ")" + extension);
                if (!System.IO.File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
