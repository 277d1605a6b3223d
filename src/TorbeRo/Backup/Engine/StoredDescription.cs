using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Reads the stored versions of a backup description file (XML) of an account.</summary>
    public static class StoredDescription
    {
        /// <summary>The newest description made at or before the given time (UTC), or null.</summary>
        public static T Newest<T>(BaseConnection connection, string historyPath, Func<T, DateTime> createdUtc, DateTime pointInTimeUtc) where T : class
        {
            PlanHistory.File info = new Status.HistoryComparer(connection, false, false).B().GetFile(historyPath);
            T newest = null;
            foreach (FileVersion version in info == null ? new List<FileVersion>() : info.Versions)
            {
                using (Stream stream = connection.OpenStoredVersion(version.CloudPath))
                {
                    var data = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    if (createdUtc(data) <= pointInTimeUtc && (newest == null || createdUtc(data) > createdUtc(newest)))
                        newest = data;
                }
            }
            return newest;
        }
    }
}
