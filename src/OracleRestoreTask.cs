/*
 * Runs an Oracle restore through the cloud restore engine and reports it as an Oracle job for
 * notifications. RunBackupWork turns the RMAN plan into an OracleRestoreStatus and passes it to
 * OracleBackupEngine.Restore for the plan's database settings, saving the status mode before and
 * after. The IOracleBackupJob members expose the connection, display name, title and backup type
 * that OracleNotificationHelper reads to build the email, SMTP and event-log messages.
 */
using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Oracle;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService;

internal class OracleRestoreTask : CloudRestoreEngine, IOracleBackupJob, IBackupTarget
{
    /// <summary>
    /// Contains backup and/or restore connection. Where should we backup or restore
    /// </summary>
    private OracleDatabaseConnection oracleDatabaseConnection;
    /// <summary>
    /// Holds only what SetBackupType stores; until it is called, BackupType returns the enum's
    /// default value.
    /// </summary>
    private OracleBackupType oracleBackupType;

    /// <summary>
    /// Basic constructor
    /// </summary>
    public OracleRestoreTask(OracleRmanPlan plan)
        : base(plan)
    {
    }

    protected OracleRmanPlan RmanPlan
    {
        get
        {
            return (OracleRmanPlan)Plan();
        }
    }

    public OracleDatabaseConnection OracleConnection
    {
        get
        {
            // The first read casts and caches the connection; GetOracleConnection below casts
            // again on every call.
            if (this.oracleDatabaseConnection == null)
            {
                this.oracleDatabaseConnection = this.GetOracleConnection();
            }
            return this.oracleDatabaseConnection;
        }
    }

    protected override void RunBackupWork()
    {
        Status().Save(ExecutionStatus.Restoring);

        var engine = new OracleBackupEngine();
        OracleDatabaseSettings destination = GetOracleConnection().DatabaseSettings;


        var oraStatus = new OracleRestoreStatus();
        // Only Restore and Recovery are handled; any other type throws before the status is
        // switched to Uploading or the engine starts.
        switch (RmanPlan.RestoreType)
        {
            case RestoreType.Restore:
                oraStatus.Init(OracleRestoreType.Restore);
                break;
            case RestoreType.Recovery:
                oraStatus.Init(OracleRestoreType.Recovery);
                break;
            default:
                throw new InvalidOperationException(LocalizedStrings.Messages.UnknownRestoreType());
        }

        oraStatus.PointInTime = RmanPlan.PointInTime;
        oraStatus.UseEncryption = RmanPlan.UseEncryption;
        // The encryption password is copied as-is from the plan, whether or not UseEncryption is
        // set.
        oraStatus.Password = RmanPlan.EncryptionPassword;

        Status().Save(ExecutionStatus.Uploading);
        engine.Restore(destination, oraStatus, CancelToken);
        // Uploaded is saved only after engine.Restore returns, and it is this mode that makes
        // BuildBackupNotification report success.
        Status().Save(ExecutionStatus.Uploaded);
    }

    protected override bool IsNotificationAllowed
    {
        get
        {
            // Always true, so every run of this task allows notifications.
            return true;
        }
    }

    protected override void SendEmailNotification()
    {
        BackupNotificationOracleServer backup = OracleNotificationHelper.BuildBackupNotification(this);
        Notification.BackupORANotification(backup);
    }

    protected override void SendSmtpNotification()
    {
        BackupNotificationOracleServer backuplog = OracleNotificationHelper.BuildBackupNotification(this);
        BackupReportClient report = BuildReport();
        report.SendBackupORAComplete(backuplog);
    }

    protected override string GetEventLogMessage()
    {
        return OracleNotificationHelper.BuildReportText(this);
    }

    public OracleBackupType BackupType
    {
        get
        {
            return oracleBackupType;
        }
    }

    public void SetBackupType(OracleBackupType orabackupType)
    {
        oracleBackupType = orabackupType;
    }

    public string DisplayName
    {
        get
        {
            return OracleConnection.DatabaseName;
        }
    }

    public string Title
    {
        get
        {
            return RmanPlan.GetSqlVersion();
        }
    }

    public OracleDatabaseConnection GetOracleConnection()
    {
        return (OracleDatabaseConnection)this.Plan().GetActualConnection();
    }
}
