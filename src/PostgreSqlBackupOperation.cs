/*
 * Backs up a PostgreSQL data directory as individual files to cloud storage. It brackets the copy
 * with server backup commands sent through one psql session. RunBackupWork checks the plan, sets
 * the upload options and refuses to run while another backup or a stale lock is present. It then
 * starts the server backup, uploads a snapshot of the data directory and, when the service is
 * running, a second pass over the xlogdir folder. After that it uploads an XML description of the
 * run, records it in History and purges old files. Both upload callbacks feed RecordFileVersion,
 * which fills the _backupData object that is serialized at the end. The notification and event-log
 * members build their counts from Status and the file uploader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine.Interfaces;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Base;
using TorbeRo.Client.SG.MBS;
using TorbeRo.Backup.Engine.BackupBrowser.PostgreSQL;
using TorbeRo.Backup.Engine.PostgreSQL;
using TorbeRo.Discover.Utils;
using System.Reflection;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Snapshot;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService.MBS;

/// <summary>
/// One instance runs one backup. _fileUploader and _psql are created during RunBackupWork, and
/// _psql is released again in OnBeforeFinish.
/// </summary>
internal class PostgreSqlBackupOperation : CloudBackupEngine
{
	/// <summary>
	/// Created by CreateSearch inside RunBackupWork, so it is null before that point;
	/// GetBackupSkippedFileCount checks for this.
	/// </summary>
	private BackupSession _fileUploader;
	/// <summary>
	/// Created on the first DoSqlCommand call and reused for every later command. OnBeforeFinish
	/// disposes it and sets it to null.
	/// </summary>
	private PsqlSession _psql;

	/// <summary>
	/// Direct cast of the engine's current plan, so it throws InvalidCastException if the plan is
	/// of another type.
	/// </summary>
	protected BackupPostgreSQLPlan PostgreSqlPlan
	{
		get
		{
			return (BackupPostgreSQLPlan)(CurrentBackupPlan);
		}
	}

	/// <summary>
	/// When true, StartServerBackup and StopAndRestartServerBackup return without sending SQL.
	/// ScanFiles then also descends into the xlogdir subfolder during the data-directory pass
	/// instead of skipping it.
	/// </summary>
	protected bool skipPgControl;

	/// <summary>
	/// Collects the description of this run: the flags, the versions, every recorded file with its
	/// sizes, and the empty folders. At the end it is written to XML, uploaded, and added to
	/// History.
	/// </summary>
	private PostgreSQLBackupData _backupData = new PostgreSQLBackupData();

	/// <summary>
	/// ScanFiles compares these names against the lowercased file name, so an entry can only match
	/// if it is itself lowercase.
	/// </summary>
	protected readonly string[] excludedFileNames = new[] {
				PostgreSqlBackupConst.PostmasterPidFileName,
				PostgreSqlBackupConst.BackupLabelFileName,
				PostgreSqlBackupConst.TableSpaceMapFileName,
				PostgreSqlBackupConst.PgStatTempFolderFileName,
				PostgreSqlBackupConst.PgReplSlotFolderName};

	public PostgreSqlBackupOperation(BackupPostgreSQLPlan backupPlan)
		: base(backupPlan)
	{
		Status().Save(ExecutionStatus.Idle);
	}

	/// <summary>
	/// The steps run in a fixed order: validate, configure, start the server backup, list, stop and
	/// restart, upload the data, upload the logs, upload the description, update History, purge. A
	/// cancellation surfaces as OperationCanceledException and is swallowed, while other exceptions
	/// propagate after the finally block runs.
	/// </summary>
	protected override void RunBackupWork()
	{
		// It is declared outside the try so that finally can dispose it. It stays null when the
		// service is off or when an exception comes before the xlogdir listing is taken.
		BackupServiceHost xlogdirListing = null;
		try
		{
			if (!PostgreSqlDataFolder.IsValidDataFolder(PostgreSqlPlan.DataDirectory))
			{
				throw new Exception(string.Format("{0} contains invalid postgresql data folder.", PostgreSqlPlan.DataDirectory));
			}

			PrepareBackup();

			// This changes an application-wide setting: file transfers go synchronously from here
			// on.
			AppHost.Instance.GetSettings().AdvancedOptions.UseSynchronousTransferForFiles = true;

			_backupData.Compressed = PostgreSqlPlan.UseCompression;
			_backupData.Encrypted = PostgreSqlPlan.UseEncryption;
			_backupData.CreateDateUTC = DateTime.UtcNow;
			_backupData.DedupDatabaseName = PostgreSqlPlan.PgDatabaseName;

			// The same settings object is reused later for the description-file upload, with
			// encryption switched off.
			var settings = base.CreateBackupOptions();

			if (InterruptedReason == EngineInterruptedReason.None)
			{
				// The filter type is set to Exclude, and no filter rules are added here.
				settings.BackupFilter.FilterType = FilterTypes.Exclude;
				settings.IsSimple = false;

				settings.UseVSSFullMode = false;
				settings.AlwaysUseVSS = false;

				settings.UseFastNtfsScan = false;

				settings.UseVSSForDifferentialUpload = false;
				// Differential upload is kept, but VSS is not used for it, matching the VSS
				// switches turned off above.
				settings.UseDifferentialUpload = true;

				PlanConnection.SetBackupOptions(true, settings);
				// UploadManager.FileBackedUp and _fileUploader.FileVersionAdded both end in
				// RecordFileVersion. Every confirmed upload therefore lands in _backupData
				// whichever component reports it.
				UploadManager = new UploadQueue(Plan().ID, History, Status());
				UploadManager.FilesOnly = false;
				UploadManager.FileBackedUp += OnFileBackedUp;

				_fileUploader = CreateSearch(settings, base.IsGfsJobSelected, Status());
				_fileUploader.FileVersionAdded += BackupFacadeFileBackedUp;
			}

			if (InterruptedReason == EngineInterruptedReason.None)
			{
				if (!ArchiveStore.DirectoryExists(PostgreSqlPlan.DataDirectory))
				{
					Logger.TraceErrorWithFormat(EngineLocalizedStrings.Error_PostgreSQLBckp_DirectoryNotExist, PostgreSqlPlan.DataDirectory);
					throw new Exception(string.Format(EngineLocalizedStrings.TordaFen_PostgreSQLBckp_NotExistDir, PostgreSqlPlan.DataDirectory));
				}

				if (!ArchiveStore.DirectoryExists(PostgreSqlPlan.BaseDirectory))
				{
					Logger.TraceErrorWithFormat(EngineLocalizedStrings.Error_PostgreSQLBckp_PgBaseDirectory, PostgreSqlPlan.BaseDirectory);
					throw new Exception(string.Format(EngineLocalizedStrings.Error_PostgreSQLBckp_PgBaseDirectory_Message, PostgreSqlPlan.BaseDirectory));
				}

				if (string.IsNullOrEmpty(PostgreSqlPlan.PgHostName))
				{
					Logger.TraceError(EngineLocalizedStrings.Error_PostgreSQLBckp_InvaidServerAdress);
					throw new Exception(EngineLocalizedStrings.Error_PostgreSQLBckp_InvaidServerAdress);
				}

				// IPEndPoint limits the port to 0..65535; for example, 70000 is rejected here.
				if (PostgreSqlPlan.PgPort < System.Net.IPEndPoint.MinPort || PostgreSqlPlan.PgPort > System.Net.IPEndPoint.MaxPort)
				{
					Logger.TraceError(EngineLocalizedStrings.Error_PostgreSQLBckp_InvaidPort);
					throw new Exception(EngineLocalizedStrings.Error_PostgreSQLBckp_InvaidPort);
				}
			}

			// When the service is off, the lock check, the server backup commands and the whole
			// xlogdir pass are skipped.
			var isServiceOff = PostgreSqlPlan.CheckRepositoryServiceIsOff();

			var marker = new PgBackupMarker() { DataDir = PostgreSqlPlan.DataDirectory };

			// An active marker for this data directory means a backup is already in progress, so
			// the run stops before touching the server.
			if (marker.IsActive)
			{
				Logger.TraceError(EngineLocalizedStrings.Error_PostgreSQLBckp_BackupInProgress);
				throw new Exception(EngineLocalizedStrings.Error_PostgreSQLBckp_BackupInProgress_Exception);
			}

			if (!isServiceOff)
			{
				string postmaster = BackupPathHelper.PathCombine(PostgreSqlPlan.DataDirectory, PostgreSqlBackupConst.PostmasterPidFileName);

				// A leftover postmaster.pid (its process gone) stops the run. The matching lines are
				// read only to fill the error text, and the exception is thrown even if reading the
				// file fails.
				if (DiskFileManager.FileExists(postmaster) && !PostgreSqlDataFolder.IsLiveLock(postmaster))
				{
					string firstLine = null;
					string fifthLine = null;

					try
					{
						using (var sr = new StreamReader(postmaster))
						{
							string line;

							while ((line = sr.ReadLine()) != null)
							{
								// The first line of the file is kept as is. Any later line that
								// starts with the data directory path (ignoring case) replaces
								// fifthLine, so the last matching line wins.
								if (firstLine == null)
								{
									firstLine = line;
								}
								else
								{
									if (line.StartsWith(PostgreSqlPlan.DataDirectory, StringComparison.InvariantCultureIgnoreCase))
									{
										fifthLine = line;
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Logger.TraceError(EngineLocalizedStrings.PostgreSQLBckp_Error, ex);
					}

					throw new Exception(
						string.Format(EngineLocalizedStrings.Error_PostgreSQLBckp_LockExists, firstLine, fifthLine));
				}

				marker.StartTime = DateTime.UtcNow;

				// Sends the start commands unless skipPgControl is set. From here until the stop,
				// the data directory is read under an active server backup.
				StartServerBackup();
			}

			// The data directory listing is built while the server backup is active and disposed a
			// few lines later, after the stop and restart.
			var dataDirectoryListing = GetFilesAndCreateFoldersList(PostgreSqlPlan.DataDirectory);

			var xlogdir = BackupPathHelper.PathCombine(PostgreSqlPlan.DataDirectory, this.PostgreSqlPlan.xlogdir);

			// Sends the stop command and then the start command again in the same psql session, so
			// the xlogdir listing below is taken after the restart.
			StopAndRestartServerBackup();

			marker.FinishTime = DateTime.UtcNow;

			// The xlogdir listing exists only when the service is running, and it is kept until
			// the log pass or the finally block.
			xlogdirListing = isServiceOff ? null : GetFilesAndCreateFoldersList(xlogdir);

			// The marker file is deleted once the server backup has been stopped, so a later run
			// does not see this one as active.
			DiskFileManager.Delete(marker.FileName);

			marker = null;

			BackupServiceHost.Dispose(dataDirectoryListing);

			// Each checkpoint like this one throws OperationCanceledException when the engine has
			// been interrupted. The catch below swallows it, so the run ends quietly through
			// finally.
			if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

			var pgVersionFileName = BackupPathHelper.PathCombine(PostgreSqlPlan.DataDirectory, PostgreSqlBackupConst.PgVersionFileName);

			if (System.IO.File.Exists(pgVersionFileName))
			{
				// The version text is stored exactly as read, including any trailing newline.
				_backupData.PgVersionShareString = System.IO.File.ReadAllText(pgVersionFileName);
			}

			// The file version string of the running assembly must parse as System.Version, or the
			// constructor throws.
			_backupData.BackupVersion =
				new System.Version(
					FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

			int dataDirectorySize = 0;
			// The root is empty, so stored paths are relative to the data directory. The files are
			// read from the snapshot path, not from the live directory.
			ScanFiles(string.Empty, BackupServiceHost.Instance().MakeSnapshot(
				PostgreSqlPlan.DataDirectory,
				CancelToken), out dataDirectorySize);

			if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

			if (ShouldSavePlanInCloud())
			{
				ThrottleUploader(_fileUploader);
			}

			// History is saved and the metadata connection is reopened before AllFilesUploaded is
			// checked, so the check sees the state just written.
			UploadManager.SaveHistory();

			if (InterruptedReason == EngineInterruptedReason.None)
			{
				UploadManager.ReopenMetadataConnection();
			}

			// The log upload and the description file depend on every data directory file having
			// uploaded. If any failed, the purge can still run, but this backup is not recorded in
			// History.
			var allFilesUploaded = AllFilesUploaded();
			
			if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

			if (allFilesUploaded)
			{
				if (!isServiceOff)
				{
					// The upload state is reset before the xlogdir pass, so the AllFilesUploaded
					// check after it covers only the log files.
					UploadManager.Reset();

					BackupServiceHost.Dispose(xlogdirListing);

					if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

					int xlogdirsize = 0;

					// The root is the xlogdir name itself, which makes ScanFiles treat the top
					// level of this scan as the log folder and strip ".whole_file" suffixes there.
					ScanFiles(PostgreSqlPlan.xlogdir, BackupServiceHost.Instance().MakeSnapshot(
						xlogdir,
						CancelToken),
						out xlogdirsize);

					// When the log folder held nothing, ScanFiles has already added its relative
					// root to EmptyFolderNames; this line also adds the full xlogdir path.
					if (xlogdirsize == 0) _backupData.EmptyFolderNames.Add(xlogdir);

					if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

					UploadManager.SaveHistory();

					if (InterruptedReason == EngineInterruptedReason.None)
					{
						UploadManager.ReopenMetadataConnection();
					}

					allFilesUploaded = AllFilesUploaded();
					if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();
				}

				if (allFilesUploaded)
				{
					var backupFileName = BackupPathHelper.OpenOrCreateBackupFileName();

					// The description file is written locally first and uploaded below; the local
					// copy is deleted after the upload.
					SerializeHelper<PostgreSQLBackupData>.ToXml(backupFileName, _backupData);

					var blFile = new BackupMetadataFile(backupFileName);

					blFile.SetDate(_backupData.CreateDateUTC);

					// The description file is uploaded without encryption, and the changed options
					// are pushed to the connection before the upload.
					settings.UseEncryption = false;
					PlanConnection.SetBackupOptions(true, settings);
					_fileUploader.BackupFile(new FileRequest(backupFileName, PostgreSqlFileNames.BuildEngineFileInfo(true, PostgreSqlFileNames.MakeBackupServiceInfo()), CancelToken), false);

					UploadManager.ReopenMetadataConnection();

					// Failing to delete the local description file is only logged and does not
					// fail the run.
					try
					{
						DiskFileManager.Delete(backupFileName);
					}
					catch (Exception ex)
					{
						Logger.TraceError(EngineLocalizedStrings.Error_PostgreSQLBckp_DelBckpConfig, ex);
					}
				}
			}

			if (InterruptedReason == EngineInterruptedReason.None)
			{
				if (allFilesUploaded)
				{
					// The run is recorded in History only when both upload passes succeeded and no
					// interrupt arrived.
					History.AddPGBackupData(_backupData);
				}
			}

			if (InterruptedReason == EngineInterruptedReason.None)
			{
				Status().Save(ExecutionStatus.Purging);

				Status().Progress = 85;

				// Transfer is closed before MBSPurger receives it, so it is closed while the
				// purger lists files.
				Transfer.Close();
				var list = new List<BrowseItem>();

				IBackupRequest purger = new MBSPurger(PostgreSqlPlan, History, Transfer, base.EnsureErrorTracker());
				// Every history file the purger returns becomes a delete operation in the queue
				// below.
				purger.GetFilesList(CancelToken);
				list.AddRange(purger.BackupHistoryFiles);

				Status().FilesToDeleteCount = list.Count;
				Status().Progress = 85;

				Logger.TraceInfoFormat(EngineLocalizedStrings.Info_PostgreSQLBckp_DeleteFiles, list.Count);

				var engine = CreateTransfer(History, true);

				try
				{
					// The delete operations run on a separate transfer engine created for this
					// purge, which is disposed even when waiting throws.
					base.EnqueueOperations(engine, new List<BackupItem>(list));
					WaitForTransfer();
				}
				finally
				{
					if (engine != null) engine.Dispose();
				}

				Logger.TraceInfo(EngineLocalizedStrings.Info_PostgreSQLBckp_End);
			}

		}
		catch (OperationCanceledException)
		{
			// do nothing
		}
		finally
		{
			// The log directory listing is released here too when the log pass did not run.
			BackupServiceHost.Dispose(xlogdirListing);
		}
	}

	/// <summary>
	/// Yields only directories that are symbolic links, as their resolved targets, and then the
	/// linked directories found under each target. Plain subdirectories are searched the same way
	/// but not yielded.
	/// </summary>
	private IEnumerable<string> SafeGetDirectories(string folder)
	{
		foreach (string dir in ArchiveStore.GetDirectories(folder))
		{
			if (new LinkInfo(dir).Attributes.HasFlag(FileAttributes.ReparsePoint)) //symbolic link
			{
				// Example: folder A is a plain folder and holds link L pointing to T.
				// SafeGetDirectories(A) yields T, then any linked folders found under T; A itself
				// is never yielded.
				string descentTarget = LinkHelper.ResolveLinkTargetSafe(dir);
				yield return descentTarget;
				foreach (var f in SafeGetDirectories(descentTarget))
				{
					yield return f;
				}
			}
			else
			{
				foreach (var f in SafeGetDirectories(dir))
				{
					yield return f;
				}
			}
		}
	}

	/// <summary>
	/// Recursively uploads every file under folderPath, storing each one under the relative path
	/// root. size is 0 only when this folder uploaded no file and counted no subfolder.
	/// </summary>
	private void ScanFiles(string root, string folderPath, out int size)
	{
		size = 0;
		int folderCount = 0;

		if (InterruptedReason != EngineInterruptedReason.None) throw new OperationCanceledException();

		// Makes root end with the separator, so "base" becomes "base" plus the separator. An empty
		// root stays empty so that top-level files have no prefix.
		if (!string.IsNullOrEmpty(root) && !root.EndsWith(UtilityPath.BackSlashDirectorySeparator))
		{
			root = string.Format("{0}{1}", root.TrimEnd('\\'), UtilityPath.BackSlashDirectorySeparator);
		}

		foreach (string folder in ArchiveStore.GetDirectories(folderPath))
		{
			var dirName = BackupPathHelper.GetFileName(folder);

			// The xlogdir folder is matched by name at any depth, ignoring case. It is skipped in
			// the data pass, and not counted, because it is uploaded in its own pass. With
			// skipPgControl set it is scanned here instead.
			if (dirName.Equals(this.PostgreSqlPlan.xlogdir, StringComparison.InvariantCultureIgnoreCase) && !skipPgControl) continue;

			folderCount++;

			string longPath;

			// A linked folder is read through a snapshot of its resolved target, but the stored
			// relative name below still uses the link's own name.
			if (new LinkInfo(folder).Attributes.HasFlag(FileAttributes.ReparsePoint))
			{
				longPath = LinkHelper.ResolveLinkTargetSafe(folder);
				longPath = BackupServiceHost.Instance().MakeSnapshot(longPath,
					CancelToken);
			}
			else
			{
				longPath = folder;
			}

			// Example: root "base" plus separator and folder "1" give "base" followed by the
			// separator and "1"; the recursive call adds the trailing separator.
			string relativeFolderName = string.Format(@"{0}{1}", root, dirName);

			ScanFiles(relativeFolderName, longPath, out size);
		}

		// True only while scanning the log folder itself, where the stored name is taken from the
		// file name with a ".whole_file" suffix removed.
		bool isLogFolder = root.TrimEnd('\\').Equals(this.PostgreSqlPlan.xlogdir, StringComparison.InvariantCultureIgnoreCase);

		foreach (string file in ArchiveStore.GetFiles(folderPath))
		{
			if (excludedFileNames.Contains(BackupPathHelper.GetFileName(file).ToLower()))
			{
				Logger.TraceInfoFormat(EngineLocalizedStrings.Verbose_PostgreSQLBckp_SkipFileWhileRestore, file);
				continue;
			}

			var historyName = file;

			// When the full path equals DataDirectoryBackupLabelFileName, the stored name is taken
			// from the path one level above the data directory, if that path exists as a file.
			if (PostgreSqlBackupConst.DataDirectoryBackupLabelFileName.Equals(file, StringComparison.InvariantCultureIgnoreCase))
			{
				historyName = DiskFileManager.FileExists(PostgreSqlDataFolder.UpToOneLevel(PostgreSqlPlan.DataDirectory)) ? PostgreSqlDataFolder.UpToOneLevel(PostgreSqlPlan.DataDirectory) : file;
			}

			if (isLogFolder)
			{
				// Example: "segment.whole_file" is stored as "segment". Only the file-name part of
				// historyName is used in the request below.
				historyName = file.EndsWith(".whole_file") ? file.Substring(0, file.Length - ".whole_file".Length) : file;
			}

			_fileUploader.BackupFile(new FileRequest(file, PostgreSqlFileNames.BuildEngineFileInfo(true, root, BackupPathHelper.GetFileName(historyName)), CancelToken), false);
			// This counts upload requests, not confirmed uploads.
			size += 1;
		}

		size += folderCount;

		if (size == 0)
		{
			// The empty root of the data directory itself is recorded as an empty string.
			_backupData.EmptyFolderNames.Add(root);
		}
	}

	/// <summary>
	/// Runs for each confirmed file version. Versions under the configuration and report folders
	/// are ignored. Example: compressed sizes 100 and 50 with original sizes 300 and null give
	/// CompressedSize 150 and OriginalSize 300.
	/// </summary>
	public void RecordFileVersion(FileVersion version)
	{
		if (version.HistoryPath.StartsWith(HistoryPathHelper.ConfigurationFolderName)) return;
		if (version.HistoryPath.StartsWith(HistoryPathHelper.ReportFolderName)) return;

		var pgFile = new PostgreSQLFile();
		pgFile.DatabaseID = version.DBId;
		pgFile.DateModifiedUTC = version.ModifyDateUTC;
		pgFile.HistoryPath = version.HistoryPath;

		_backupData.Files.Add(pgFile);
		_backupData.CompressedSize += version.CompressedSize;

		var size = version.OriginalSize;

		if (size != null)
		{
			_backupData.OriginalSize += version.OriginalSize.Value;
		}
	}

	/// <summary>
	/// Adds the status failures to the file uploader's failed and skipped counts. Before the
	/// uploader exists, only the status count is returned.
	/// </summary>
	private int GetBackupSkippedFileCount()
	{
		// Example: 1 status failure, 2 uploader failures and 3 skipped versions give 6.
		int skippedFileCount = Status().TotalFailedFileCount;

		if (_fileUploader != null)
		{
			skippedFileCount += _fileUploader.FailedFileCount;
			skippedFileCount += _fileUploader.SkippedFileVersions.Count;
		}

		return skippedFileCount;
	}

	/// <summary>
	/// Uploaded files plus skipped or failed ones, used as the
	/// number of files to back up in notifications and reports.
	/// </summary>
	protected int GetFilesToBackupCount()
	{
		// Example: 10 uploaded files plus 6 skipped or failed give 16.
		int fileCount = Status().TotalUploadedFileCount;
		fileCount += GetBackupSkippedFileCount();

		return fileCount;
	}

	protected override bool IsNotificationAllowed
	{
		get { return true; }
	}

	/// <summary>
	/// Clears the skipped versions and ends the psql session that owns the server backup. It also
	/// resets the shared BackupServiceHost, and clears FatalException before the base class runs
	/// its finish steps.
	/// </summary>
	protected override void OnBeforeFinish()
	{
		if (UploadManager != null)
		{
			UploadManager.SkippedFileVersions.Clear();

		}
		_psql?.Dispose();
		_psql = null;
		BackupServiceHost.Instance().Reset();

		FatalException = null;

		base.OnBeforeFinish();
	}

	/// <summary>
	/// The three notification senders share one pattern. DiffDataToBackup is -1 unless the
	/// connection supports advanced differential uploads, in which case it equals the uploaded
	/// size.
	/// </summary>
	protected override void SendCommonFinishedNotification()
	{
		if (Plan() == null || Status() == null) return;
		if (PlanConnection == null) return;

		long diffSize = -1;

		if (PlanConnection.IsSupportAdvancedDifferential)
		{
			diffSize = Status().TotalUploadedFileSize;
		}

		var failedFilesCount = GetBackupSkippedFileCount();

		var notificationFiles = new TorbeRo.Client.SG.MBS.BackupNotificationFiles();

		FillClientNotification(notificationFiles);

		notificationFiles.FilesCopied = Status().TotalUploadedFileCount;
		notificationFiles.FilesFailed = failedFilesCount;
		notificationFiles.FilesScanned = Status().TotalScannedFileCount;
		notificationFiles.FilesToBackup = GetFilesToBackupCount();

		notificationFiles.DataCopied = Status().TotalUploadedFileSize;
		notificationFiles.DataToBackup = Status().TotalDataSize;
		notificationFiles.DataScanned = Status().TotalScannedFileSize;
		notificationFiles.DiffDataToBackup = diffSize;

		// The warning is logged only when sending failed and the notification was meant for the
		// end user.
		if (!BackupNotification2Proxy.BackupFilesNotification(notificationFiles, CancelToken) && notificationFiles.SendNotificationToEndUser)
		{
			Logger.TraceWarning(EngineLocalizedStrings.Warning_FailedNotify);
		}
	}

	protected override BackupObjectTypes GetBackupObjectType()
	{
		return BackupObjectTypes.File;
	}

	protected override void SendEmailNotification()
	{
		if (Plan() == null || Status() == null) return;
		if (PlanConnection == null) return;

		long diffSize = -1;

		if (PlanConnection.IsSupportAdvancedDifferential)
		{
			diffSize = Status().TotalUploadedFileSize;
		}

		var failedFilesCount = GetBackupSkippedFileCount();

		var notificationFiles = new TorbeRo.Backup.Engine.WebService.BackupNotificationFiles();

		FillWebNotification(notificationFiles);

		notificationFiles.FilesCopied = Status().TotalUploadedFileCount;
		notificationFiles.FilesFailed = failedFilesCount;
		notificationFiles.FilesScanned = Status().TotalScannedFileCount;
		notificationFiles.FilesToBackup = GetFilesToBackupCount();

		notificationFiles.DataCopied = Status().TotalUploadedFileSize;
		notificationFiles.DataToBackup = Status().TotalDataSize;
		notificationFiles.DataScanned = Status().TotalScannedFileSize;
		notificationFiles.DiffDataToBackup = diffSize;

		Notification.BackupFilesNotification(notificationFiles);
	}

	/// <summary>
	/// The SMTP report is sent with empty snapshot fields, a thread count of -1 and multiThreaded
	/// set to false.
	/// </summary>
	protected override void SendSmtpNotification()
	{
		if (Plan() == null || Status() == null) return;
		if (PlanConnection == null) return;

		long diffSize = -1;

		if (PlanConnection.IsSupportAdvancedDifferential)
		{
			diffSize = Status().TotalUploadedFileSize;
		}

		var failedFilesCount = GetBackupSkippedFileCount();

		var notificationFiles = new TorbeRo.Backup.Engine.WebService.BackupNotificationFiles();

		FillWebNotification(notificationFiles);

		notificationFiles.FilesCopied = Status().TotalUploadedFileCount;
		notificationFiles.FilesFailed = failedFilesCount;
		notificationFiles.FilesScanned = Status().TotalScannedFileCount;
		notificationFiles.FilesToBackup = GetFilesToBackupCount();

		notificationFiles.DataCopied = Status().TotalUploadedFileSize;
		notificationFiles.DataToBackup = Status().TotalDataSize;
		notificationFiles.DataScanned = Status().TotalScannedFileSize;
		notificationFiles.DiffDataToBackup = diffSize;

		bool multiThreaded = false;
		int threadsCount = -1;
		string snapshotNameOrTag = string.Empty;
		string sourceSnapshotType = string.Empty;
		string destinationSnapshotType = string.Empty;
		string destinationSnapshotNameOrTag = string.Empty;
		string destinationSnapshotCreated = string.Empty;

		var report = BuildReport();

		report.SetDelayPurgeFiles(notificationFiles.DelayPurgeFiles);
		report.SetDaysLeftToPurge(notificationFiles.DaysLeftToPurge);

		report.Send(
			Status().TotalUploadedFileCount,
			failedFilesCount,
			Status().TotalScannedFileCount,
			Status().TotalFileCount,
			Status().TotalUploadedFileSize,
			Status().TotalDataSize,
			Status().TotalScannedFileSize,
			threadsCount,
			0,
			diffSize,
			multiThreaded,
			false /* It is backup */,
			snapshotNameOrTag,
			sourceSnapshotType,
			destinationSnapshotType,
			destinationSnapshotNameOrTag,
			destinationSnapshotCreated,
			null
			);
	}

	/// <summary>
	/// Builds a fixed-order text block. The user name and email lines appear only when they are
	/// set, and the differential line only when diffSize is above 0. A pre or post action appears
	/// only when it is enabled and was executed.
	/// </summary>
	protected override string GetEventLogMessage()
	{
		var reportBuilder = new StringBuilder();

		reportBuilder.Append(EngineLocalizedStrings.Report_Product);
		reportBuilder.Append(EngineSettings.ProductName);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_ProductVersion);
		reportBuilder.Append(EngineSettings.GetEngineVersion());
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_Plan);
		reportBuilder.Append(Plan().Name);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_Destination);
		reportBuilder.Append(Plan().GetActualConnection().BackupPath);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_Container);
		reportBuilder.Append(Plan().GetActualConnection().Bucket);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_Duration);
		reportBuilder.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
		reportBuilder.Append(Environment.NewLine);

		if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
		{
			reportBuilder.Append(EngineLocalizedStrings.Report_UserName);
			reportBuilder.Append(EngineSettings.Instance.NotificationSettings.UserName);
			reportBuilder.Append(Environment.NewLine);
		}

		if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
		{
			reportBuilder.Append(EngineLocalizedStrings.Report_Email);
			reportBuilder.Append(EngineSettings.Instance.NotificationSettings.Email);
			reportBuilder.Append(Environment.NewLine);
		}

		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_FilesScanned);
		reportBuilder.Append(Status().TotalScannedFileCount);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_FilesToBeBacked);
		reportBuilder.Append(GetFilesToBackupCount());
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_FilesBackedUp);
		reportBuilder.Append(Status().TotalUploadedFileCount);
		reportBuilder.Append(Environment.NewLine);
		int skippedFilesCount = GetBackupSkippedFileCount();
		reportBuilder.Append(EngineLocalizedStrings.Report_SkippedFiles);
		reportBuilder.Append(skippedFilesCount);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_BytesRead);
		reportBuilder.Append(Status().TotalScannedFileSize);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_BytesToBeBacked);
		reportBuilder.Append(Status().TotalDataSize);
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_BytesBackedUp);
		reportBuilder.Append(Status().TotalUploadedFileSize);
		reportBuilder.Append(Environment.NewLine);

		long diffSize = -1;

		if (PlanConnection.IsSupportAdvancedDifferential)
		{
			diffSize = Status().TotalUploadedFileSize;
		}

		if (diffSize > 0)
		{
			reportBuilder.Append(EngineLocalizedStrings.Report_BytesDiffBackedUp);
			reportBuilder.Append(diffSize);
			reportBuilder.Append(Environment.NewLine);
		}

		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(EngineLocalizedStrings.Report_DynamicChunkSizes);
		reportBuilder.Append(GetBackupStatusText());
		reportBuilder.Append(Environment.NewLine);
		reportBuilder.Append(Environment.NewLine);

		if (Plan().Actions != null)
		{
			bool isPrePostActionPresent = false;
			if (Plan().Actions.Pre != null && Plan().Actions.Pre.Enabled && Plan().Actions.Pre.Executed)
			{
				reportBuilder.AppendFormat(EngineLocalizedStrings.Report_PreCommand, Plan().Actions.Pre.CommandLine);
				reportBuilder.Append(Environment.NewLine);
				reportBuilder.AppendFormat(EngineLocalizedStrings.Report_Status, Plan().Actions.Pre.Failed ? EngineLocalizedStrings.Report_Failed : EngineLocalizedStrings.Report_Succeeded);
				reportBuilder.Append(Environment.NewLine);
				isPrePostActionPresent = true;
			}
			if (Plan().Actions.Post != null && Plan().Actions.Post.Enabled && Plan().Actions.Post.Executed)
			{
				reportBuilder.AppendFormat(EngineLocalizedStrings.Report_PostCommand, Plan().Actions.Post.CommandLine);
				reportBuilder.Append(Environment.NewLine);
				reportBuilder.AppendFormat(EngineLocalizedStrings.Report_Status, Plan().Actions.Post.Failed ? EngineLocalizedStrings.Report_Failed : EngineLocalizedStrings.Report_Succeeded);
				reportBuilder.Append(Environment.NewLine);
				isPrePostActionPresent = true;
			}
			if (isPrePostActionPresent)
			{
				reportBuilder.Append(Environment.NewLine);
			}
		}

		return reportBuilder.ToString();
	}

	private void DoSqlCommand(string commandText)
	{
		// One psql session for the whole run: PostgreSQL 15 stops a backup only in the session that started it.
		if (_psql == null)
		{
			// The connection values are read from the plan only when the session is first created;
			// later calls reuse that session.
			_psql = new PsqlSession(this.PostgreSqlPlan.GetPsqlPath(), this.PostgreSqlPlan.PgPort, this.PostgreSqlPlan.PgUser,
				this.PostgreSqlPlan.PgPassword, this.PostgreSqlPlan.PgHostName, this.PostgreSqlPlan.PgDatabaseName);
		}
		_psql.Execute(commandText);
	}

	/// <summary>
	/// Resets the shared BackupServiceHost instance and collects the folder plus every linked
	/// target beneath it into a set, so a target reached twice is added once. It then runs
	/// ProcessDismissing on a new host, whose events update Status. The caller disposes the
	/// returned host.
	/// </summary>
	protected BackupServiceHost GetFilesAndCreateFoldersList(string folderName)
	{
		BackupServiceHost.Instance().Reset();
		var dismissing = new HashSet<string>();

		dismissing.Add(BackupServiceHost.InternalDismissPath(folderName));

		foreach (var file in SafeGetDirectories(folderName))
		{
			dismissing.Add(BackupServiceHost.InternalDismissPath(file));
		}

		var listing = new BackupServiceHost();
		listing.InnerHashRestart += _backupFacadeInnerHashRestart;
		listing.InnerHashProceed += _backupFacadeInnerHashProceed;
		listing.ProgressChanged += _backupFacadeProgressChanged;
		listing.ProcessDismissing(dismissing, new List<DismissRule>(0), ProcessObjects.ElementType.hash, CancelToken);

		return listing;
	}

	/// <summary>
	/// Sends the start command, then the formatted start command labelled with the current UTC
	/// time.
	/// </summary>
	public void StartServerBackup()
	{
		if (skipPgControl) return;

		Logger.TraceInfo(EngineLocalizedStrings.Info_AutoBckp_Start);
		this.DoSqlCommand(PostgreSqlBackupConst.BackupStartCommand);

		string labelName = string.Format(PostgreSqlBackupConst.SnapshotShadowName, DateTime.UtcNow.ToString(PostgreSqlBackupConst.SnapshotShadowNameFormat));

		Logger.TraceInfoFormat(EngineLocalizedStrings.Info_AutoBckp_Vlog, labelName);
		this.DoSqlCommand(string.Format(PostgreSqlBackupConst.BackupStartFormatCommand, labelName));
	}

	private void StopAndRestartServerBackup()
	{
		if (skipPgControl) return;

		Logger.TraceInfo(EngineLocalizedStrings.Info_SqlBckp_Start);
		this.DoSqlCommand(PostgreSqlBackupConst.StopBackupCommand);

		Logger.TraceInfo(EngineLocalizedStrings.Info_AutoBckp_Start);
		this.DoSqlCommand(PostgreSqlBackupConst.BackupStartCommand);
	}

	private void _backupFacadeInnerHashRestart(object sender, Progress2EventArgs e)
	{
		this.Status().Description = e.Text;
		this.Status().Save(ExecutionStatus.ScanningHash);
	}

	private void _backupFacadeInnerHashProceed(object sender, Progress2EventArgs e)
	{
		this.Status().Description = e.Text;
		this.Status().Save(ExecutionStatus.CalculatingHash);
	}

	/// <summary>
	/// Transfer progress during hashing is reported as ScanningHash, the same state as a hash
	/// restart.
	/// </summary>
	private void _backupFacadeProgressChanged(object sender, TransferStatusArgs e)
	{
		this.Status().Description = e.Text;
		this.Status().Save(ExecutionStatus.ScanningHash);
	}

	private void OnFileBackedUp(object sender, ItemEventArgs e)
	{
		// The item is cast directly, so any item that is not a BackupFileWriter throws
		// InvalidCastException.
		this.RecordFileVersion(((BackupFileWriter)e.Item).FileVersion);
	}

	private void BackupFacadeFileBackedUp(object sender, EventArgs<FileVersionRecord> e)
	{
		this.RecordFileVersion(e.Params.FileVersion);
	}
}
