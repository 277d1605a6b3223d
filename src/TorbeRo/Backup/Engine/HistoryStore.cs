using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Reads the SQL Server backup history kept in a destination.</summary>
    public class HistoryStore
    {
        private HistoryStore(BaseConnection connection, bool useCache)
        {
            Connection = connection;
            UseCache = useCache;
        }

        public BaseConnection Connection { get; private set; }

        public bool UseCache { get; private set; }

        public static HistoryStore Create(BaseConnection connection, bool useCache)
        {
            return new HistoryStore(connection, useCache);
        }

        public InstanceHistory GetInstanceHistory(string instanceName)
        {
            throw new NotImplementedException();
        }
    }
}
