/*
 * Lists the databases of an SQL Server instance found in a destination's history and loads each
 * one's history. GetInstanceHistory keeps the file records under the instance folder and takes the
 * first path segment below it as the database name.
 */
using System;
using System.Linq;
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

        /// <summary>The loaded history of each database of the instance found in the destination's history.</summary>
        public InstanceHistory GetInstanceHistory(string instanceName)
        {
            HistoryDatabase database = SqliteDatabaseAccessor.GetDatabaseUtil(Connection, false);
            // The added slash makes StartsWith match only paths inside that folder; e.g. folder
            // "inst/" and path "inst/Sales/a.bak" give the name "Sales".
            string folder = PathResolver.GetHistoryPath(instanceName, string.Empty, string.Empty).TrimEnd('/') + "/";
            // Distinct comes before ToDictionary because ToDictionary throws on a repeated key,
            // and one database has many files.
            return new InstanceHistory(database.GetFiles()
                .Where(f => f.HistoryPath.StartsWith(folder, StringComparison.Ordinal))
                .Select(f => f.HistoryPath.Substring(folder.Length).Split('/')[0])
                .Distinct()
                .ToDictionary(name => name, name =>
                {
                    var history = new DatabaseHistory(name, database, instanceName);
                    history.LoadHistory();
                    return history;
                }));
        }
    }
}
