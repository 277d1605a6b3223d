namespace TorbeRo.Client.SG.MBS
{

    public class BackupNotificationBase
    {
    }

    public enum BackupStatuses
    {
        Failed,
        Interrupted,
        Succeeded,
        Success,
        Warning
    }

    public class CloudStorageProvider
    {
    }

    public class ActionCommandInfo
    {
    }

    public class BackupObjectTypes
    {
    }

    public class BackupNotificationExchangeServer
    {
    }

    public enum ActionCommandResult
    {
        Canceled,
        Error,
        Failed,
        NotStarted,
        OK,
        Succeeded,
        Success,
        TimedOut,
        Warning
    }

    public class ExchangeDatabaseBackupInfo
    {
    }

    public class SQLDatabaseBackupInfo
    {
    }

    public class BackupNotificationSystemImage
    {
    }
    public class BackupNotificationFiles
    {
    }
}
