// Stand-in for Windows image backup (wbadmin): a run copies a prepared image folder to the target share.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Status;
using Messages = LocalizedStrings.Messages;

namespace TorbeRo.Backup.Engine
{
    public sealed class FileTransferSession : IDisposable
    {
        private EventHandler<TransferStatusArgs> statusChanged;

        private FileTransferSession()
        {
        }

        public static FileTransferSession Create()
        {
            return new FileTransferSession();
        }

        public void AddStatusChangedHandler(EventHandler<TransferStatusArgs> handler)
        {
            statusChanged += handler;
        }

        public List<string> CreateSubjectList(IEnumerable<string> subjects)
        {
            return new List<string>(subjects ?? new string[0]);
        }

        /// <summary>
        /// Replaces the host folder under the target's image folder with one image folder, a copy of
        /// the folder EngineSettings.SystemImageSourceFolder names.
        /// </summary>
        public void RunBackup(List<string> subjects, string backupTarget, string targetPath, string login, string password, CancellationState cancellation)
        {
            string source = EngineSettings.Instance.SystemImageSourceFolder;
            if (!Directory.Exists(source))
                throw new DirectoryNotFoundException(source);
            string host = BackupPathHelper.Combine(targetPath.TrimEnd('\\') + Messages.TargetPathSuffix(), Messages.ContentFolderName(), System.Net.Dns.GetHostName());
            ArchiveStore.DeleteDirectory(host, true);
            string image = Path.Combine(host, "Backup " + DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(image, file.Substring(source.TrimEnd('/', '\\').Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
                if (statusChanged != null)
                    statusChanged(this, new TransferStatusArgs(Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
        }
    }
}
