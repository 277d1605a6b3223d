using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Base;
using TorbeRo.Client.SG.MBS;

internal class DatabaseRestoreWorker : CloudRestoreEngine
{
    /// <summary>
    /// Reported as the SQL version by all three notification senders; it starts empty.
    /// </summary>
    string _sqlVersion = String.Empty;
    #region Fields

	/// <summary>
	/// Count of databases whose restore threw in RunBackupWork. Any value above zero makes
	/// ResolveFinalStatus report the whole run as Error.
	/// </summary>
	int _errors = 0;

    /// <summary>
    /// Exception messages in the order the databases failed. Only the first one becomes the run's
    /// final error.
    /// </summary>
    readonly List<string> _errorMsgs = new List<string>();

    /// <summary>
    /// One entry per database of the plan, added before its restore is tried. A database that fails
    /// still appears in every report, with Error status.
    /// </summary>
    readonly List<DatabaseEntry> DbRestoreTasks = new List<DatabaseEntry>();

    #endregion

    #region Internals
	/// <summary>
	/// Per-database state: the backup files of its chain in apply order, where they are written,
	/// and the outcome. Status starts as Success and only the catch in RunBackupWork changes it, to
	/// Error.
	/// </summary>
	private class DatabaseEntry
	{
		public DatabaseEntry(RestoreDatabase database)
		{
			Database = database;
			Files = new List<BackupFileInfo>();
			Status = OperationStatus.Success;
		}

		/// <summary>
		/// Copied from the plan. Null or empty selects the mangled-path naming in ResolveName.
		/// </summary>
		public string NameTemplate { get; set; }

		public RestoreDatabase Database { get; private set; }

		public List<BackupFileInfo> Files { get; private set; }

		/// <summary>
		/// With no template, the name comes from PathResolver.GetMangledFilePath. Otherwise the
		/// localized database-name and timestamp placeholders are replaced first, and then each
		/// %...% pair. The text between the percent signs is passed as a format to
		/// version.Versions.ToString, and on success the whole pair, signs included, is replaced by
		/// the result. A pair whose format throws is left as literal text. For example, "A%bad%B"
		/// with a throwing format comes back unchanged.
		/// </summary>
		public string ResolveName(BackupFileInfo version)
		{
			if (string.IsNullOrEmpty(NameTemplate))
				return PathResolver.GetMangledFilePath(Database.DatabaseName, version.LastModifiedTime, version.Versions);
			var res = NameTemplate;

			res = res.Replace(LocalizedStrings.Messages.strDatabaseName, Database.DatabaseName);
			res = res.Replace(LocalizedStrings.Messages.strTimestamp, PathResolver.GetFileTimestampString(version.LastModifiedTime));

			// Scan start. It moves only past a pair that failed to format; after a successful
			// replacement the next search begins at the same position.
			int pos = 0;
			while (res.IndexOf('%', pos) >= 0)
			{
				var pos1 = res.IndexOf('%', pos);
				if (pos1 < 0)
					break;
				// An opening '%' with no partner ends the loop, so the rest of the template is
				// kept as written.
				var pos2 = res.IndexOf('%', pos1 + 1);
				if (pos2 < 0)
					break;
				try
				{
					var format = version.Versions.ToString(res.Substring(pos1 + 1, pos2 - pos1 - 1));
					res = res.Remove(pos1, (pos2 - pos1) + 1);
					res = res.Insert(pos1, format);
				}
				catch
				{
					// Steps past the closing '%' so the same failing pair is not retried forever.
					pos = pos2 + 1;
				}
			}

			return res;
		}

		/// <summary>
		/// Used only when the plan is not a database plan. The file lands under TargetLocation at
		/// the name built from the template.
		/// </summary>
		public string ResolveLocation(BackupFileInfo version)
		{
			return BackupPathHelper.GetRelativeDecryptedPath(TargetLocation, ResolveName(version));
		}

		/// <summary>
		/// The indexer throws ArgumentOutOfRangeException when the chain is empty.
		/// </summary>
		public BackupFileInfo FirstFile
		{
			get { return Files[0]; }
		}

		/// <summary>
		/// Set in RunBackupWork. It is the plan's TargetFolder, or the destination instance's local
		/// SQL folder for a database plan.
		/// </summary>
		public string TargetLocation { get; set; }

		public OperationStatus Status { get; set; }
	}
	#endregion  Internals

	#region Properties

	/// <summary>
	/// A hard cast, so a plan that is not a BackupPlan throws here. RunBackupWork further tests
	/// whether it is a RestoreDatabasePlan.
	/// </summary>
	private BackupPlan DatabaseRestorePlan
	{
		get { return (BackupPlan)CurrentRestorePlan; }
	}

	#endregion

    #region Constructors
	/// <summary>
	/// The status is saved as Uploading at construction. ProgressContext later switches it to
	/// Downloading once the first file is stored.
	/// </summary>
	public DatabaseRestoreWorker(BackupPlan plan) : base(plan)
	{
		Status().Save(ExecutionStatus.Uploading);
	}
	#endregion

    #region Protected methods

	/// <summary>
	/// Any failed database makes the run Error with the first failure's message, whether or not it
	/// was canceled. Only a run with no failures is left to the base class.
	/// </summary>
	protected override ExecutionStatus ResolveFinalStatus(bool canceled, out BaseError error)
	{
		if (_errors > 0)
		{
			error = new ExpectedError(_errorMsgs[0]);
			return ExecutionStatus.Error;
		}

		return base.ResolveFinalStatus(canceled, out error);
	}

	/// <summary>
	/// Progress state for one database. The overall percentage is (CurrentStep*100 +
	/// Progress)/TotalSteps in integer arithmetic. With 3 files, each finishing at 100, it reads
	/// 100/3=33, then 200/3=66, then 300/3=100. This only works because RunBackupWork calls
	/// OnProgress before incrementing CurrentStep.
	/// </summary>
	private class ProgressContext
	{
	    public string DatabaseName;

	    public int TotalSteps;

		public int CurrentStep;

		public DatabaseRestoreWorker Owner;

		public void OnProgress(object sender, FileNotification progressEventArgs)
		{
			// With no database name the event is ignored and nothing is saved.
			if (!string.IsNullOrEmpty(DatabaseName))
			{
				// Status() is saved on every progress event, which also switches the reported state
				// to Downloading.
				Owner.Status().Progress = (CurrentStep*100 + progressEventArgs.Progress)/TotalSteps;
				// The description carries the database name and the per-file percentage, not the
				// overall one.
				Owner.Status().Description =
					string.Format(Resources.strRestoringDatabase, DatabaseName, progressEventArgs.Progress);
				Owner.Status().Save(ExecutionStatus.Downloading);
			}
		}
	}

	/// <summary>
	/// Notifications are permitted for every run of this worker.
	/// </summary>
	protected override bool IsNotificationAllowed
	{
	    get { return true; }
	}

	/// <summary>
	/// Builds one result per entry, always typed Full, named by NewDatabaseName when set, and sized
	/// as the sum of its chain files. Any status other than Error counts as copied. The result is
	/// sent through BackupNotification2Proxy; a false return is logged only when the notification
	/// is marked for the end user.
	/// </summary>
	protected override void SendCommonFinishedNotification()
	{
        var items = new List<DatabaseBackupResult>();

		int successfulRestores = 0, failedRestores = 0;

        foreach (var db in DbRestoreTasks)
        {
            // The reported name is the one the database was restored under, falling back to its
            // source name.
            var destName = db.Database.NewDatabaseName ?? db.Database.DatabaseName;
            var status = db.Status;

            var result = new DatabaseBackupResult()
                {
                    BackupType = BackupType.Full,
                    DatabaseName = destName,
                    Status = status
                };
            items.Add(result);

            // Size is the total of all files in the chain: the full, the differential and every
            // log.
            foreach (var item in db.Files)
            {
                result.Size += item.Size;
            }

            if (status != OperationStatus.Error)
                successfulRestores++;
            else
                failedRestores++;
        }

        // Stays empty unless the plan is a RestoreDatabasePlan, which has a destination instance.
        var destinationInstanceName = string.Empty;
        if (DatabaseRestorePlan is TorbeRo.Backup.Engine.Plan.RestoreDatabasePlan)
            destinationInstanceName = ((RestoreDatabasePlan)DatabaseRestorePlan).DestinationInstanceName;

        var notification = new BackupNotificationSQLServer();
		FillClientNotification(notification);
        // Each result goes through CreateSQLDatabaseBackupInfo, which throws on any backup type or
        // status it does not map.
        notification.Databases = items.Select(CreateSQLDatabaseBackupInfo).ToArray();
        notification.DatabasesCopied = successfulRestores;
        notification.DatabasesFailed = failedRestores;
        notification.DatabasesScanned = items.Count;
        notification.InstanceName = destinationInstanceName;
        notification.SqlVersion = _sqlVersion;

        // Only a failed send that was meant for the end user is logged; other failures pass
        // silently.
        if (!TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy.BackupSQLNotification(notification, CancelToken))
        {
            if (notification.SendNotificationToEndUser)
            {
			    Logger.Error(LocalizedStrings.Messages.strCanNotSendEmailNotification);
            }
        }

	}

	/// <summary>
	/// Marks this run as an MS SQL restore for the base class.
	/// </summary>
	protected override BackupObjectTypes GetBackupObjectType()
	{
		return BackupObjectTypes.MsSql;
	}

	/// <summary>
	/// Same aggregation as SendCommonFinishedNotification, but it uses the web-service notification
	/// types and NotificationService. The object type must be set here explicitly on the
	/// web-service notification.
	/// </summary>
	protected override void SendEmailNotification()
	{
        var items = new List<DatabaseBackupResult>();

		int successfulRestores = 0, failedRestores = 0;

        foreach (var db in DbRestoreTasks)
        {
            var destName = db.Database.NewDatabaseName ?? db.Database.DatabaseName;
            var status = db.Status;

            var result = new DatabaseBackupResult()
                {
                    BackupType = BackupType.Full,
                    DatabaseName = destName,
                    Status = status
                };
            items.Add(result);

            foreach (var item in db.Files)
            {
                result.Size += item.Size;
            }

            if (status != OperationStatus.Error)
                successfulRestores++;
            else
                failedRestores++;
        }

        var destinationInstanceName = string.Empty;
        if (DatabaseRestorePlan is TorbeRo.Backup.Engine.Plan.RestoreDatabasePlan)
            destinationInstanceName = ((RestoreDatabasePlan)DatabaseRestorePlan).DestinationInstanceName;

        var notification = new TorbeRo.Backup.Engine.WebService.BackupNotificationSQLServer();
		FillWebNotification(notification);
        notification.Databases = items.Select(CreateWebServiceSQLDatabaseBackupInfo).ToArray();
        notification.DatabasesCopied = successfulRestores;
        notification.DatabasesFailed = failedRestores;
        notification.DatabasesScanned = items.Count;
        notification.InstanceName = destinationInstanceName;
        notification.SqlVersion = _sqlVersion;
        notification.BackupObjectType = TorbeRo.Backup.Engine.WebService.BackupObjectTypes.MsSql;
        NotificationService.BackupSQLNotification(notification);
	}

	/// <summary>
	/// Same aggregation again; the counts and per-database results are handed to the report from
	/// BuildReport instead of a notification object.
	/// </summary>
	protected override void SendSmtpNotification()
	{
        var items = new List<DatabaseBackupResult>();

		int successfulRestores = 0, failedRestores = 0;

        foreach (var db in DbRestoreTasks)
        {
            var destName = db.Database.NewDatabaseName ?? db.Database.DatabaseName;
            var status = db.Status;

            var result = new DatabaseBackupResult()
                {
                    BackupType = BackupType.Full,
                    DatabaseName = destName,
                    Status = status
                };
            items.Add(result);

            foreach (var item in db.Files)
            {
                result.Size += item.Size;
            }

            if (status != OperationStatus.Error)
                successfulRestores++;
            else
                failedRestores++;
        }

        var destinationInstanceName = string.Empty;
        if (DatabaseRestorePlan is TorbeRo.Backup.Engine.Plan.RestoreDatabasePlan)
            destinationInstanceName = ((RestoreDatabasePlan)DatabaseRestorePlan).DestinationInstanceName;

        var report = BuildReport();
        report.SendDatabaseReport(destinationInstanceName, _sqlVersion, items.Count, successfulRestores, failedRestores, items);
	}

	#endregion

    /// <summary>
    /// Maps a result to the client notification types. Warning counts as Success; Failed and
    /// Canceled both map to TimedOut. Any other value throws ArgumentOutOfRangeException, which
    /// leaves the calling notification method.
    /// </summary>
    private static SQLDatabaseBackupInfo CreateSQLDatabaseBackupInfo(DatabaseBackupResult dbRestoreStatusItem)
	{
		var item = new SQLDatabaseBackupInfo();
		switch (dbRestoreStatusItem.BackupType)
		{
			case BackupType.Full:
				item.BackupType = SQLBackupType.Full;
				break;
			case BackupType.Differencial:
				item.BackupType = SQLBackupType.Diff;
				break;
			case BackupType.TransactionLog:
				item.BackupType = SQLBackupType.Log;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
        item.DatabaseName = dbRestoreStatusItem.DatabaseName;
        item.Message = dbRestoreStatusItem.Message;
        switch (dbRestoreStatusItem.Status)
		{
			case OperationStatus.Success:
				item.Result = ActionCommandResult.Success;
				break;
            case OperationStatus.Warning:
                item.Result = ActionCommandResult.Success;
                break;
			case OperationStatus.Error:
				item.Result = ActionCommandResult.Failed;
				break;
			case OperationStatus.Failed:
				item.Result = ActionCommandResult.TimedOut;
				break;
			case OperationStatus.Canceled:
				item.Result = ActionCommandResult.TimedOut;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
        item.Size = dbRestoreStatusItem.Size;
		return item;
	}
    /// <summary>
    /// The same mapping for the web-service types, case for case, so both channels report identical
    /// results.
    /// </summary>
    private static TorbeRo.Backup.Engine.WebService.SQLDatabaseBackupInfo CreateWebServiceSQLDatabaseBackupInfo(DatabaseBackupResult dbRestoreStatusItem)
	{
        var item = new TorbeRo.Backup.Engine.WebService.SQLDatabaseBackupInfo();
		switch (dbRestoreStatusItem.BackupType)
		{
			case BackupType.Full:
                item.BackupType = TorbeRo.Backup.Engine.WebService.SQLBackupType.Full;
				break;
			case BackupType.Differencial:
                item.BackupType = TorbeRo.Backup.Engine.WebService.SQLBackupType.Diff;
				break;
			case BackupType.TransactionLog:
                item.BackupType = TorbeRo.Backup.Engine.WebService.SQLBackupType.Log;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
        item.DatabaseName = dbRestoreStatusItem.DatabaseName;
        item.Message = dbRestoreStatusItem.Message;
        switch (dbRestoreStatusItem.Status)
		{
            case OperationStatus.Success:
                item.Result = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Success;
				break;
            case OperationStatus.Warning:
                item.Result = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Success;
                break;
            case OperationStatus.Error:
                item.Result = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Failed;
				break;
			case OperationStatus.Failed:
                item.Result = TorbeRo.Backup.Engine.WebService.ActionCommandResult.TimedOut;
				break;
			case OperationStatus.Canceled:
                item.Result = TorbeRo.Backup.Engine.WebService.ActionCommandResult.TimedOut;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
        item.Size = dbRestoreStatusItem.Size;
		return item;
	}

	/// <summary>
	/// Counts databases the same way as the notifications, then writes a plain-text summary. It
	/// covers the product and plan details, the connection's backup path and bucket, elapsed time,
	/// optional user name and email, the counts, and the status counters. Pre and post command
	/// blocks follow only when those actions ran.
	/// </summary>
	protected override string GetEventLogMessage()
	{
        var items = new List<DatabaseBackupResult>();

		int successfulRestores = 0, failedRestores = 0;

        foreach (var db in DbRestoreTasks)
        {
            var destName = db.Database.NewDatabaseName ?? db.Database.DatabaseName;
            var status = db.Status;

            var result = new DatabaseBackupResult()
            {
                BackupType = BackupType.Full,
                DatabaseName = destName,
                Status = status
            };
            items.Add(result);

            foreach (var item in db.Files)
            {
                result.Size += item.Size;
            }

            if (status != OperationStatus.Error)
                successfulRestores++;
            else
                failedRestores++;
        }

        var body = new StringBuilder();
        body.Append(LocalizedStrings.Messages.strRestoredDatabasesStatus);
        body.Append(EngineSettings.ProductName);
        body.Append(Environment.NewLine);
        body.Append(LocalizedStrings.Messages.strProductVersion);
        // The version of the assembly running this code.
        body.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString());
        body.Append(Environment.NewLine);
        body.Append(LocalizedStrings.Messages.strPlan);
        body.Append(Plan().Name);
        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strBackupLocation);
        body.Append(Plan().GetActualConnection().BackupPath);
        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strS3Bucket);
        body.Append(Plan().GetActualConnection().Bucket);
        body.Append(Environment.NewLine);

        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strExecutionTime);
        body.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        body.Append(Environment.NewLine);
		// User name and email lines appear only when set, so the summary has no empty fields.
		if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
		{
			body.Append(LocalizedStrings.Messages.strUserName);
			body.Append(EngineSettings.Instance.NotificationSettings.UserName);
			body.Append(Environment.NewLine);
		}
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            body.Append(LocalizedStrings.Messages.strEmail);
            body.Append(EngineSettings.Instance.NotificationSettings.Email);
            body.Append(Environment.NewLine);
        }
        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strNumberOfDatabasesScanned);
        body.Append(items.Count);
        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strDatabasesCopied);
        body.Append(successfulRestores);
        body.Append(Environment.NewLine);
        
        body.Append(LocalizedStrings.Messages.strDatabasesFailed);
        body.Append(failedRestores);
        body.Append(Environment.NewLine);

        body.Append(LocalizedStrings.Messages.strFilesDeleted);
        // Deleted-file count and uploaded size come from the shared run status, not from
        // DbRestoreTasks.
        body.Append(Status().TotalDeletedFileCount);
        body.Append(Environment.NewLine);

        body.Append(Environment.NewLine);
        body.Append(LocalizedStrings.Messages.strTotalUploadedSize);
        body.Append(Status().TotalUploadedFileSize);
        body.Append(Environment.NewLine);
        body.Append(LocalizedStrings.Messages.strCBHomePage);
        body.Append(GetBackupStatusText());
        body.Append(Environment.NewLine);
        body.Append(Environment.NewLine);
        
        // Tracks whether any command block was written, so the trailing blank line is added only
        // then.
        bool hasCommands = false;
        if (Plan().Actions != null)
        {
            // A pre-action is listed only if it exists, is enabled and actually executed; Failed
            // picks the status text.
            if (Plan().Actions.Pre != null && Plan().Actions.Pre.Enabled && Plan().Actions.Pre.Executed)
            {
                body.AppendFormat(LocalizedStrings.Messages.strCommandLine, Plan().Actions.Pre.CommandLine);
                body.Append(Environment.NewLine);
                body.AppendFormat(LocalizedStrings.Messages.strCommandStatus,
                                  Plan().Actions.Pre.Failed ? LocalizedStrings.Messages.strFailed : LocalizedStrings.Messages.strCommandSuccess);
                body.Append(Environment.NewLine);
                hasCommands = true;
            }
            // Post-action, under the same three conditions as the pre-action.
            if (Plan().Actions.Post != null && Plan().Actions.Post.Enabled && Plan().Actions.Post.Executed)
            {
                body.AppendFormat(LocalizedStrings.Messages.strPostCommandLine, Plan().Actions.Post.CommandLine);
                body.Append(Environment.NewLine);
                body.AppendFormat(LocalizedStrings.Messages.strPostCommandStatus,
                                  Plan().Actions.Post.Failed ? LocalizedStrings.Messages.strFailed : LocalizedStrings.Messages.strCommandSuccess);
                body.Append(Environment.NewLine);
                hasCommands = true;
            }
            if (hasCommands)
                body.Append(Environment.NewLine);
        }

		return body.ToString();
	}

    /// <summary>
    /// For each database of the plan: its chain up to the plan's point in time (MinValue: the
    /// latest) is downloaded, full first, into the target folder (a database plan: the local SQL
    /// folder of the destination instance, then restored there under the new name and removed).
    /// A failed database is counted and the next one runs.
    /// </summary>
    protected override void RunBackupWork()
    {
        // The plan's password is placed in the shared application options before any stored
        // version is opened below.
        AppHost.Instance.Options.AdvancedOptions.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;
        // Null means files are only saved to the plan's target folder, with no SQL Server restore.
        var databasePlan = DatabaseRestorePlan as RestoreDatabasePlan;
        InstanceHistory history = HistoryStore.Create(PlanConnection, true).GetInstanceHistory(DatabaseRestorePlan.InstanceName);
        // Maps each file's Id to the cloud path that OpenStoredVersion reads.
        HistoryDatabase versions = SqliteDatabaseAccessor.GetDatabaseUtil(PlanConnection, false);
        foreach (RestoreDatabase database in DatabaseRestorePlan.Databases)
        {
            // The entry is created and registered before the try, so a database that throws is
            // still reported with Error.
            var entry = new DatabaseEntry(database)
            {
                NameTemplate = DatabaseRestorePlan.NameTemplate,
                TargetLocation = databasePlan == null ? DatabaseRestorePlan.TargetFolder : EngineSettings.Instance.GetMSSQLLocalFolder(databasePlan.DestinationInstanceName)
            };
            DbRestoreTasks.Add(entry);
            try
            {
                DatabaseHistory databaseHistory = history.GetDatabaseHistory(database.DatabaseName);
                // A PointInTime of MinValue is turned into MaxValue, so every version qualifies
                // and the latest chain is taken. A database with no history gets an empty list,
                // which yields an empty chain.
                entry.Files.AddRange(GetChain(databaseHistory == null ? new List<HistoryEntry>() : databaseHistory.FullHistory, CurrentRestorePlan.PointInTime == DateTime.MinValue ? DateTime.MaxValue : CurrentRestorePlan.PointInTime));
                // An empty chain becomes an exception, handled like any other failure by the catch
                // below.
                if (entry.Files.Count == 0)
                {
                    throw new InvalidOperationException(string.Format(Resources.strErrorDatabaseNotFound, database.DatabaseName));
                }
                // TotalSteps is at least 1 after the check above, so the progress division cannot
                // be by zero.
                var progress = new ProgressContext { DatabaseName = database.DatabaseName, TotalSteps = entry.Files.Count, Owner = this };
                var paths = new List<string>();
                foreach (BackupFileInfo file in entry.Files)
                {
                    // Staged for the server under the backup file's own name, unique per backup.
                    string path = databasePlan == null ? entry.ResolveLocation(file) : BackupPathHelper.Combine(entry.TargetLocation, Path.GetFileName(file.HistoryPath));
                    // Creates every missing parent folder and does nothing if the folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // The stored version is copied in full; File.Create overwrites an existing
                    // file at the path.
                    using (Stream source = PlanConnection.OpenStoredVersion(versions.GetVersion(file.Id).CloudPath))
                    using (Stream target = File.Create(path))
                    {
                        source.CopyTo(target);
                    }
                    paths.Add(path);
                    // Progress is reported only once a file is fully written, and the step
                    // advances afterwards, as the ProgressContext formula requires.
                    progress.OnProgress(this, new FileNotification { Progress = 100 });
                    progress.CurrentStep++;
                }
                // Paths are passed in chain order, full first, as the restore applies them. The
                // staged files are deleted only after RestoreDatabase returns; if it throws, they
                // stay on disk and the entry is marked Error.
                if (databasePlan != null)
                {
                    new SqlServerConnection(databasePlan.DestinationInstanceName).RestoreDatabase(database.NewDatabaseName ?? database.DatabaseName, paths);
                    paths.ForEach(File.Delete);
                }
            }
            catch (Exception ex)
            {
                // Any exception for one database is logged, recorded and counted, and the loop
                // goes on with the next database.
                Logger.Error((object)ex.Message, ex);
                entry.Status = OperationStatus.Error;
                _errors++;
                _errorMsgs.Add(ex.Message);
            }
        }
    }

    /// <summary>
    /// The files that rebuild a database at a time, in the order they apply: the last full made
    /// by then, the last differential on it made by then, and the log backups after that one.
    /// </summary>
    internal static List<BackupFileInfo> GetChain(List<HistoryEntry> chains, DateTime pointInTime)
    {
        // LastOrDefault takes the last entry in list order whose Date is not after the point, so
        // the list is expected oldest first. No such entry means an empty chain.
        HistoryEntry chain = chains.LastOrDefault(e => e.Date <= pointInTime);
        if (chain == null)
        {
            return new List<BackupFileInfo>();
        }
        List<BackupFileInfo> files = chain.Versions.Where(v => v.BackupTime <= pointInTime).ToList();
        // Index of the last full or differential version. Logs before it are superseded by it.
        int basis = files.FindLastIndex(v => v.BackupType != BackupType.LogTransaction);
        // Keeps index 0 (the chain's full), the basis, and the logs after the basis. For example,
        // versions F, L1, D1, L2, D2, L3, L4 give basis 4 and the result F, D2, L3, L4. If the
        // basis is 0, the full is followed by all later logs. If no version is a full or
        // differential, the basis is -1 and every version is kept.
        return files.Where((v, i) => i == 0 || i == basis || (i > basis && v.BackupType == BackupType.LogTransaction)).ToList();
    }
}
