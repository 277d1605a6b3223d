/*
 * Turns the state of an Oracle job into the web notification record and the plain-text report used
 * for the event log. BuildBackupNotification reads the job's title, connection, size and status
 * mode, and maps the mode to a result. ToWebBackupType and GetBackupTypeName are parallel switches
 * over the same Oracle backup types, one giving the web enum and one giving a localized label.
 * BuildReportText writes the report line by line from the plan, the status, engine settings and
 * the plan's pre and post actions.
 */
using System;
using System.Reflection;
using System.Text;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Oracle;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService;
using TorbeRo.Base;

public static class OracleNotificationHelper
{
    internal static BackupNotificationOracleServer BuildBackupNotification(IOracleBackupJob ora)
    {
        var backuplog = new BackupNotificationOracleServer();
        // common fields
        ora.FillWebNotification(backuplog);
        backuplog.BackupType = ToWebBackupType(ora.BackupType);
        var oraConnection = ora.GetOracleConnection();
        backuplog.DatabaseName = ora.DisplayName;
        backuplog.InstanceName = oraConnection.DatabaseSettings.InstanceName;
        backuplog.SqlVersion = ora.Title;
        // Size is the status's UploadedFileSize, while the text report shows
        // TotalUploadedFileSize.
        backuplog.Size = ora.Status().UploadedFileSize;
        // Success needs the Uploaded mode or the final Completed one (the only mode a finished
        // backup has); Canceled maps to canceled and every other mode, including still running, to error.
        if (ora.Status().Mode is ExecutionStatus.Uploaded or ExecutionStatus.Completed)
        {
            backuplog.Result = ActionCommandResult.Success;
        }
        else 
            if (ora.Status().Mode == ExecutionStatus.Canceled)
            {
                backuplog.Result = ActionCommandResult.Canceled;
            }
            else
            {
                backuplog.Result = ActionCommandResult.Error;
            }
        return backuplog;
    }

    /// <summary>
    /// Maps the engine's Oracle type to the web enum. FULL and Full both map to Full, and any value
    /// not listed also falls back to Full through the initial value.
    /// </summary>
    public static ORABackupType ToWebBackupType(OracleBackupType backuptype)
    {
        var orabackuptype = ORABackupType.Full;
        switch (backuptype)
        {
            case OracleBackupType.ExpdpExport:
                orabackuptype = ORABackupType.Export;
                break;
            case OracleBackupType.RMANBackup:
                orabackuptype = ORABackupType.RMAN;
                break;
            case OracleBackupType.FULL:
            case OracleBackupType.Full:
                orabackuptype = ORABackupType.Full;
                break;
            case OracleBackupType.FullOffline:
                orabackuptype = ORABackupType.FullOffline;
                break;
        }
        return orabackuptype;
    }

    /// <summary>
    /// Gives the localized label for a backup type. A type not listed returns String.Empty, not a
    /// fallback label.
    /// </summary>
    public static String GetBackupTypeName(OracleBackupType backuptype)
    {
        var typeName = String.Empty;
        switch (backuptype)
        {
            case OracleBackupType.ExpdpExport:
                typeName = LocalizedStrings.Messages.ExpdpExport();
                break;
            case OracleBackupType.RMANBackup:
                typeName = LocalizedStrings.Messages.RMANBackup();
                break;
            case OracleBackupType.FULL:
            case OracleBackupType.Full:
                typeName = LocalizedStrings.Messages.Full();
                break;
            case OracleBackupType.FullOffline:
                typeName = LocalizedStrings.Messages.FullOffline();
                break;
        }
        return typeName;
    }


    internal static String BuildReportText(IOracleBackupJob backup)
    {
        var plan = backup.Plan();
        var planStatus = backup.Status();

        var builder = new StringBuilder();
        builder.Append(LocalizedStrings.Messages.ProgramName());
        builder.Append(EngineSettings.ProductName);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.VersionLabel());
        // The version is that of the assembly this helper is compiled into.
        builder.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString());
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.JobName());
        builder.Append(plan.Name);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.Destination());
        builder.Append(backup.GetOracleConnection().BackupPath);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.ElapsedTime());
        builder.Append(TordaFenLogger.TimeSpanToString(planStatus.ElapsedTime));
        builder.Append(Environment.NewLine);

        // User name and email lines are written only when the setting is non-empty; a null or
        // empty value leaves the line out entirely.
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            builder.Append(LocalizedStrings.Messages.NameLabel());
            builder.Append(EngineSettings.Instance.NotificationSettings.UserName);
            builder.Append(Environment.NewLine);
        }

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            builder.Append(LocalizedStrings.Messages.Email());
            builder.Append(EngineSettings.Instance.NotificationSettings.Email);
            builder.Append(Environment.NewLine);
        }

        builder.Append(Environment.NewLine);

        // The cast requires the plan's actual connection to be an OracleDatabaseConnection; any
        // other connection type throws InvalidCastException.
        var oraConnection = (OracleDatabaseConnection)plan.GetActualConnection();


        builder.Append(LocalizedStrings.Messages.DatabaseInformation());
        builder.Append(LocalizedStrings.Messages.HostLabel() + oraConnection.DatabaseSettings.GetHost());
        builder.Append(LocalizedStrings.Messages.FormatVersion() + backup.Title);
        builder.Append(LocalizedStrings.Messages.DatabaseName() + backup.DisplayName);
        string backuptype;

        // The backup type line is written only when the job reports IsEnabled; otherwise the
        // report goes straight to the upload amount.
        if (backup.IsEnabled)
        {
            backuptype = GetBackupTypeName(backup.BackupType);
            builder.Append(LocalizedStrings.Messages.BackupType() + backuptype);
            builder.Append(Environment.NewLine);
        }


        builder.Append(LocalizedStrings.Messages.AmountOfUploadedData());
        builder.Append(planStatus.TotalUploadedFileSize);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.NumberOfFilesCounter());
        builder.Append(backup.GetBackupStatusText());
        builder.Append(Environment.NewLine);

        builder.Append(Environment.NewLine);

        Actions actions = plan.Actions;
        if (actions != null)
        {
            bool actionPrinted = false;
            // An action is reported only when it exists, is enabled and has actually run; the
            // result line reads its Failed flag.
            if (actions.Pre != null && actions.Pre.Enabled && actions.Pre.Executed)
            {
                builder.AppendFormat(LocalizedStrings.Messages.PreActionCommandFormat(), actions.Pre.CommandLine);
                builder.Append(Environment.NewLine);
                builder.AppendFormat(LocalizedStrings.Messages.ResultFormat(), actions.Pre.Failed ? LocalizedStrings.Messages.ActionCommandResultFaled() : LocalizedStrings.Messages.ActionCommandResultSuccess());
                builder.Append(Environment.NewLine);
                actionPrinted = true;
            }

            // The post-action result uses its own PostResultFormat, not the ResultFormat used for
            // the pre-action.
            if (actions.Post != null && actions.Post.Enabled && actions.Post.Executed)
            {
                builder.AppendFormat(LocalizedStrings.Messages.PostActionCommandFormat(), actions.Post.CommandLine);
                builder.Append(Environment.NewLine);
                builder.AppendFormat(LocalizedStrings.Messages.PostResultFormat(), actions.Post.Failed ? LocalizedStrings.Messages.ActionCommandResultFaled() : LocalizedStrings.Messages.ActionCommandResultSuccess());
                builder.Append(Environment.NewLine);
                actionPrinted = true;
            }
            // The extra blank line comes only after at least one action was printed, so a plan
            // with no printed actions adds no spacing.
            if (actionPrinted)
            {
                builder.Append(Environment.NewLine);
            }
        }


        return builder.ToString();
    }
}
