/*
 * Defines what the engine needs from a backup job: IBackupTarget gives its plan, connection,
 * status text and enabled flag, and IOracleBackupJob adds the Oracle-specific type, names, plan
 * status and connection.
 */
using System.Runtime.CompilerServices;

using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Oracle;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.WebService;


interface IBackupTarget
{
    [SpecialName]
    string GetBackupStatusText();

    [SpecialName]
    BasePlan Plan();

    [SpecialName]
    BaseConnection Connection();

    [SpecialName]
    bool IsEnabled { get; }
}


internal interface IOracleBackupJob : IBackupTarget
{
    /// <summary>
    /// The caller supplies the notification object, and the job adds its own details to it.
    /// </summary>
    void FillWebNotification(BackupNotificationBase notification);

    [SpecialName]
    OracleBackupType BackupType { get; }

    [SpecialName]
    string DisplayName { get; }

    [SpecialName]
    string Title { get; }

    [SpecialName]
    TorbeRo.Backup.Engine.Status.PlanStatus Status();

    /// <summary>
    /// Returns the Oracle-specific type, while Connection returns only the base connection type.
    /// </summary>
    OracleDatabaseConnection GetOracleConnection();

    /// <summary>
    /// Redeclares GetBackupStatusText, hiding the inherited member for callers typed as this interface.
    /// </summary>
    [SpecialName]
    string GetBackupStatusText();
}
