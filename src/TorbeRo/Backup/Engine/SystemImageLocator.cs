using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the stored system images of an account from their metadata files.
    /// </summary>
    public class SystemImageLocator
    {
        private readonly BaseConnection connection;
        private readonly string accountPath;

        private SystemImageLocator(BaseConnection connection, string accountPath)
        {
            this.connection = connection;
            this.accountPath = accountPath;
        }

        public static SystemImageLocator Create(BaseConnection connection, string accountPath)
        {
            return new SystemImageLocator(connection, accountPath);
        }

        /// <summary>The newest image of the given kind made at or before the given time, or null.</summary>
        public SystemImageSet GetImageSet(SystemImageBackupKinds kind, DateTime pointInTimeUtc)
        {
            throw new NotImplementedException();
        }
    }
}
