using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The upload session of a SQL Server backup run; it counts the database backups stored.</summary>
    public class SqlUploadManager : UploadQueue
    {
        public SqlUploadManager(Guid planId, HistoryDatabase counter, PlanStatus status)
            : base(planId, counter, status)
        {
            FileBackedUp += (s, e) => { if (e.Item is SqlBackupFile) status.UploadedDatabaseCount++; };
        }
    }
}
