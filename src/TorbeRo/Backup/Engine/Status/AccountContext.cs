using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// One storage account seen through its history database. HistoryComparer is the concrete
    /// context; it overrides GetConnection and GetDatabase. The folder and history maintenance
    /// members need the storage design and throw until then.
    /// </summary>
    public class AccountContext
    {
        public virtual BaseConnection GetConnection()
        {
            throw new NotImplementedException();
        }

        public virtual HistoryDatabase GetDatabase()
        {
            throw new NotImplementedException();
        }

        public virtual void CreateFolders()
        {
            throw new NotImplementedException();
        }

        public virtual void Refresh()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops history rows of uploads that never finished. A version is recorded only once it is
        /// stored (FileVersionUpload), so no such rows are left.
        /// </summary>
        public virtual void DeleteHistoryNotInPendingFiles()
        {
        }
    }
}
