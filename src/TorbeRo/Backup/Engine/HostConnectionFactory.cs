using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Opens the view of the virtual machine backups of an account (see HostConnection). The
    /// path form names the account by its backup path.
    /// </summary>
    public static class HostConnectionFactory
    {
        public static HostConnection Create(BaseConnection connection, bool refresh)
        {
            return HostConnection.Create(connection, refresh);
        }

        public static HostConnection Create(BaseConnection connection, string accountPath)
        {
            return HostConnection.Create(connection, true);
        }
    }
}
