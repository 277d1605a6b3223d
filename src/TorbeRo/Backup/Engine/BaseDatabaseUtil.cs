using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The engine's own database (not per account): runs, imports, licence sockets and the time
    /// each account's history was last synchronised.
    /// </summary>
    public class BaseDatabaseUtil
    {
        /// <summary>
        /// When the local history of the connection was last rebuilt from storage (local time of the
        /// copy the rebuild keeps; long ago when it never ran).
        /// </summary>
        public static DateTime A(BaseConnection connection)
        {
            return System.IO.File.GetLastWriteTime(SqliteDatabaseAccessor.GetDataBaseUtilWithOldHistoryData(connection).Path);
        }

        /// <summary>
        /// Records the socket count licensed for a host.
        /// </summary>
        public static void A(string host, int sockets)
        {
            throw new NotImplementedException();
        }

        public int GetRunId(string jobId)
        {
            throw new NotImplementedException();
        }

        public long GetCreationTime(int runId)
        {
            throw new NotImplementedException();
        }

        public ImportStatus GetImportStatus(string jobId)
        {
            throw new NotImplementedException();
        }

        public void UpdateImportStatus(string jobId, ImportStatus status)
        {
            throw new NotImplementedException();
        }

        public void DeleteImport(string jobId)
        {
            throw new NotImplementedException();
        }
    }
}
