using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Checks the backups of one database against a retention policy and raises FileFound for
    /// each backup to delete.
    /// </summary>
    public class RetentionChecker
    {
        private EventHandler<EventArgs<DeleteOperation>> fileFound;

        public RetentionChecker(RetentionPolicy policy, BaseConnection connection)
        {
            Policy = policy;
            Connection = connection;
        }

        public RetentionPolicy Policy { get; private set; }

        public BaseConnection Connection { get; private set; }

        public void AddFileFoundHandler(EventHandler<EventArgs<DeleteOperation>> handler)
        {
            fileFound += handler;
        }

        public void Check(DatabaseHistory history)
        {
            throw new NotImplementedException();
        }
    }
}
