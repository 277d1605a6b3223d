namespace TorbeRo.Backup.Engine.WebService
{
    public class ActionCommandInfo
    {
    }

    public class ActionCommandResult
    {
    }

    public class BackupNotificationBase
    {
    }

    public enum BackupStatuses
    {
    }

    public enum CloudStorageProvider
    {
    }

    public class CostEstimatesInfo
    {
    }

    public class EndUserException : System.Exception
    {
    }

    public class ExchangeDatabaseBackupInfo
    {
    }

    public class Notification2
    {
    }

    public enum PlanTypes
    {
    }

    public class SQLDatabaseBackupInfo
    {
    }

    public class WebServiceFactory
    {
    }

    public class BackupNotificationExchangeServer
    {
    }
    public class BackupNotificationSystemImage
    {
    }
    public class BackupNotificationFiles
    {
    }
}
