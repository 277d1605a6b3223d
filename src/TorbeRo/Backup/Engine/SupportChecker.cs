using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// What a storage connection is: a managed (deduplicating) account, whose VM and Exchange
    /// support must be checked, or a file-system share that must be connected first.
    /// IsDedupConnection, IsSimpleBackup and IsExchangeAccount are one test; a is the share test
    /// and B the share's root folder.
    /// </summary>
    public static class SupportChecker
    {
        public static bool IsDedupConnection(BaseConnection connection)
        {
            return connection is DedupConnection;
        }

        public static bool IsSimpleBackup(BaseConnection connection)
        {
            return IsDedupConnection(connection);
        }

        public static bool IsExchangeAccount(BaseConnection connection)
        {
            return IsDedupConnection(connection);
        }

        public static bool a(BaseConnection connection)
        {
            return connection is FileSystemConnection;
        }

        public static string B(BaseConnection connection)
        {
            return connection == null ? null : connection.GetRootFolderPath(false);
        }
    }
}
