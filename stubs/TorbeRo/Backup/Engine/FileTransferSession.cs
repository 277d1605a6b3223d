// Stand-in for Windows image backup (wbadmin): a run copies a prepared image folder to the target share.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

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

        public void RunBackup(List<string> subjects, string backupTarget, string targetPath, string login, string password, CancellationState cancellation)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
