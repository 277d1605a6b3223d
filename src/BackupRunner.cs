/*
 * Runs one saved plan from the command line. RunPlan turns the switch arguments into start options
 * and backup types, sets up settings and logging, and loads the plan named by the first remaining
 * argument. It records a STARTING status, registers the plan with BandwidthMonitor, takes the
 * plan's running mutex, then picks a job class by the plan's runtime type and returns the result
 * of that job's Run. The job and ez fields are shared with the bandwidth and exception handlers,
 * which can fire while Run is in progress. The finally block releases the job and the bandwidth
 * registration when they exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Oracle;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.Exchange;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Status.Monitoring;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Base;

using LocalResource = LocalizedStrings.Messages;

class BackupRunner
{
    /// <summary>
    /// Stays null until the type dispatch in RunPlan assigns it, so the exception handlers and the
    /// finally block check it for null.
    /// </summary>
    private BackupRunner2 job;
    /// <summary>
    /// The loaded plan; OnBandwidthChanged and the finally block read it, and its ID keys the
    /// BandwidthMonitor registration.
    /// </summary>
    private BasePlan ez;
    private PlanStatus planStatus;

    /// <summary>
    /// The failed-backup mode is handled first for every plan type. After that, the first matching
    /// plan type picks a localized text, and any mode without its own text falls back to the enum
    /// name.
    /// </summary>
    private string GetStartModeDescription(BasePlan plan, PlanStartMode mode)
    {
        if (mode == PlanStartMode.TAKE_FAILED_BACKUP_NOW)
        {
            return LocalResource.VALUE__ID23;
        }

        if (plan is BackupDatabasePlan)
        {
            switch (mode)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    return LocalResource.VALUE__ID24;
                case PlanStartMode.START_DIFFERENTIAL_UPLOAD_NOW:
                    return LocalResource.VALUE__ID25;
                case PlanStartMode.START_LOG_BACKUP_NOW:
                    return LocalResource.VALUE__ID26;
                default:
                    return mode.ToString();
            }
        }

        if (plan is global::TorbeRo.Backup.Engine.Plan.Plan)
        {
            switch (mode)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    // For a Plan run on schedule, the text depends on UseDifferentialUpload: true
                    // gives VALUE__ID27, false gives VALUE__ID28, which is the same text as
                    // TAKE_FULL_BACKUP_NOW.
                    return ((global::TorbeRo.Backup.Engine.Plan.Plan)plan).UseDifferentialUpload 
                        ? LocalResource.VALUE__ID27 
                        : LocalResource.VALUE__ID28;

                case PlanStartMode.TAKE_FULL_BACKUP_NOW:
                    return LocalResource.VALUE__ID28;
                default:
                    return mode.ToString();
            }
        }

        // Oracle backup plans return here, before the BaseBackupPlan check, so they always log the
        // bare mode name.
        if (plan is OracleDatabaseBackupPlan)
        {
            return mode.ToString();
        }

        if (plan is BaseBackupPlan)
        {
            switch (mode)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    return LocalResource.VALUE__ID27;
                case PlanStartMode.TAKE_FULL_BACKUP_NOW:
                    return LocalResource.VALUE__ID24;
                default:
                    return mode.ToString();
            }
        }

        // Only reached by plans matching none of the types above, and only the scheduled mode gets
        // a localized text.
        if (mode == PlanStartMode.UPDATE_BY_SCHEDULE)
        {
            return LocalResource.VALUE__ID29;
        }

        return mode.ToString();
    }

    /// <summary>
    /// Returns true only when the job's Run returns true; each early stop and each caught exception
    /// yields false.
    /// </summary>
    public bool RunPlan(string[] args)
    {
        try
        {
            var isFullBackup = false;
            var startOptions = new StartOptions(PlanStartMode.UPDATE_BY_SCHEDULE);
            var backupType = BackupType.FULL;
            var oracleBackupType = OracleBackupType.FULL;
            bool restartFailed = false;
            // Switches are found and removed in a copy of args, so the remaining arguments keep
            // their order: j[0] is the plan to load and j[1], if present, the settings folder.
            // List.Remove drops only the first occurrence, so a repeated switch stays in j and
            // shifts those positions.
            var j = new List<string>(args);

            // Each switch found replaces startOptions, so the last one checked wins. With both the
            // full and differential switches, isFullBackup stays true but the mode is
            // START_DIFFERENTIAL_UPLOAD_NOW.
            if (j.Contains(BasePlan.FullParameterSwitch))
            {
                j.Remove(BasePlan.FullParameterSwitch);
                isFullBackup = true;
                startOptions = new StartOptions(PlanStartMode.TAKE_FULL_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.RestartFailedSwitch))
            {
                j.Remove(BasePlan.RestartFailedSwitch);
                restartFailed = true;
                startOptions = new StartOptions(PlanStartMode.TAKE_FAILED_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.Incremental0BackupSwitch))
            {
                j.Remove(BasePlan.Incremental0BackupSwitch);
                oracleBackupType = OracleBackupType.LV0_INCREMENTAL;
                startOptions = new StartOptions(PlanStartMode.START_INCREMENTAL_BACKUP_0_NOW);
            }

            // The differential and log switches also overwrite the Oracle type, so the
            // incremental-0 level survives only when neither is given. With all three switches,
            // backupType is TLOG and oracleBackupType is LV1.
            if (j.Contains(BasePlan.DiffBackupSwitch))
            {
                j.Remove(BasePlan.DiffBackupSwitch);
                backupType = BackupType.DIFFERENTIAL;
                oracleBackupType = OracleBackupType.DIFFERENTIAL;
                startOptions = new StartOptions(PlanStartMode.START_DIFFERENTIAL_UPLOAD_NOW);
            }

            if (j.Contains(BasePlan.TLogBackupSwitch))
            {
                j.Remove(BasePlan.TLogBackupSwitch);
                backupType = BackupType.TLOG;
                oracleBackupType = OracleBackupType.LV1;
                startOptions = new StartOptions(PlanStartMode.START_LOG_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.GFSJobBackupSwitch))
            {
                string gfsJobType = null;
                // The argument after the GFS switch, whatever it is, becomes the GFS value and is
                // removed before the switch, so index still points at the switch. For [P, G, X]
                // with G the switch, X is the value and j ends as [P]. For [G, P] the plan path is
                // consumed, j ends empty and the run stops below. With the switch last, the value
                // is null.
                int index = j.IndexOf(BasePlan.GFSJobBackupSwitch);
                if (index >= 0 && (index + 1) < j.Count)
                {
                    gfsJobType = j[index + 1];
                    j.RemoveAt(index + 1);
                }
                j.RemoveAt(index);
                startOptions = new StartOptions(PlanStartMode.RUN_GFS_JOB);
                startOptions.SetGfsValue(gfsJobType);
            }

            // With nothing left to name a plan, the run ends before settings or a plan are loaded,
            // though the finally block still completes ExecutionCleanup.
            if (j.Count == 0)
            {
                Logger.Error(LocalResource.VALUE__ID0);
                Console.WriteLine(LocalResource.VALUE__ID1);

                return false;
            }

            StartupInitializer.Initialize();
            ProcessDefaults.Apply();

            if (j.Count > 1)
            {
                EngineSettings.DefaultSettingsFolder = j[1];
            }

            // Until the plan is known, logging goes to the task scheduler log file; after loading,
            // the file name switches to the plan's own log.
            TordaFenLogger.InMemoryEventListSize = EngineSettings.Instance.LogInMemoryEventListSize;
            TordaFenLogger.LogFileName = EngineSettings.TaskSchedulerLogFileName;

            EngineSettings.UIInitWaitNoMoreRequired();
            // These handlers are attached before the plan loads and before job exists. A failure
            // from here on reaches OnUnhandledException or OnThreadException, which pass it to the
            // job only once one has been created.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Application.ThreadException += OnThreadException;
            ThreadErrorRegistrar.Register(OnThreadException);

            // Once ez is set, the finally block tries the BandwidthMonitor cleanup on every later
            // exit and turns any failure there into a warning.
            ez = LicenseValidator.LoadPlan(j[0]);

            BandwidthMonitor.Publish(new StatusMessageEvent(String.Format(LocalResource.VALUE__ID2, ez.ID), CallBackEventTypes.Info, true));

            // Start receives the configured rollback count, and SetMaxSizeRollBackups is set to -1
            // only after the logger has started.
            TordaFenLogger.SetMaxSizeRollBackups(EngineSettings.Instance.LogMaxSizeRollBackups);
            TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(ez);
            TordaFenLogger.Start(EngineSettings.Instance.LogMaxSizeRollBackups);
            TordaFenLogger.SetMaxSizeRollBackups(-1);
            TordaFenLogger.LoggingLevel = EngineSettings.Instance.LoggingLevel;

            // If another process holds this plan's running mutex, the run stops without error.
            // This is checked before the status is saved, the flag is set and the mutex is
            // acquired, so the other run's state is left alone.
            if (MutexHelper.IsLocked(ez.GetPlanIsRunningMutexPath()))
            {
                Logger.Warn(LocalResource.VALUE__ID7);

                return false;
            }

            // The STARTING status is saved before the connection check, so a run rejected there
            // still leaves a status record.
            planStatus = new PlanStatus(ez.ID);
            planStatus.SetEngineMode();
            planStatus.Save(ExecutionStatus.STARTING);

            Logger.Info(LocalResource.VALUE__ID3);
            Logger.Info(LocalResource.VALUE__ID4, EngineSettings.ProductName, 
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            if (ez != null)
            {
                Logger.Info(LocalResource.VALUE__ID5, ez.Name, ez.ID, ez.GetType().Name, GetStartModeDescription(ez, startOptions.GetMode()));
            }

            // A plan without a connection gets a fresh status saved as FAILED with
            // AccountNotDefinedError, replacing the STARTING record. The thrown exception lands in
            // the catch below, so RunPlan returns false.
            if (ez.GetActualConnection() == null)
            {
                planStatus = new PlanStatus(ez.ID);
                planStatus.Error = new AccountNotDefinedError();
                planStatus.Save(ExecutionStatus.FAILED);

                throw new AccountNotDefinedException();
            }

            // Plans default to the Cloud connection type and switch to Local when hybrid or when
            // the connection's CloudType matches the listed value. RegisterPlan returns the limit
            // that applies to this plan.
            var bandwidthSettings = new BandwidthPlanSettings
            {
                PlanId = ez.ID.ToString(),
                PlanConnectionType = PlanConnectionType.Cloud
            };

            if (ez.IsHybrid() ||
                ByteEncoder.IsIn(ez.GetActualConnection().CloudType, new object[] { LocalResource.VALUE__ID21 }))
            {
                bandwidthSettings.PlanConnectionType = PlanConnectionType.Local;
            }

            var bandwidthLimit = BandwidthMonitor.RegisterPlan(bandwidthSettings);

            // The handler keeps the engine's current limit in step with later changes; the finally
            // block removes it and unregisters by the same ID string.
            BandwidthMonitor.AddBandwidthChangedHandler(OnBandwidthChanged);
            EngineSettings.Instance.SetCurrentBandwidthLimit(bandwidthLimit);

            if (!string.IsNullOrEmpty(EngineSettings.Instance.MBSEndpoint))
            {
                Logger.Info(LocalResource.VALUE__ID16, EngineSettings.Instance.MBSEndpoint);
            }

            Logger.Debug(LocalResource.VALUE__ID6, Thread.CurrentThread.CurrentUICulture, Thread.CurrentThread.CurrentCulture);

            // The flag and mutex are taken only after the mutex and connection checks, so a run
            // stopped by either never takes them.
            BackupRunner2.SetPlanFlag(ez);

            MutexHelper.Acquire(ez.GetPlanIsRunningMutexPath());

            // A plan that LicenseValidator rejects throws here, after the flag and mutex are set,
            // and ends in the catch with a false result.
            if (!LicenseValidator.IsAllowed(ez))
            {
                throw new NotImplementedException(LocalResource.VALUE__ID8);
            }

            // The first matching type check picks the job, so a plan that also passes a later
            // check never reaches it. A type matching no branch throws NotImplementedException,
            // and the catch returns false.
            if (ez is VmFileLevelRestorePlan)
            {
                job = new VmFileLevelRestoreTask(ez as VmFileLevelRestorePlan);
            }
            else if (ez is RestoreVirtualMachinesToCloudPlan) //Should be here due to RestoreDiskImageToCloudPlan
            {
                // Remote restores to any of the three cloud targets use RemoteDiskImageRestoreJob,
                // while local restores get a target-specific job. If none of the four targets
                // matches, job stays null, and the SetRunContext call below throws
                // NullReferenceException, which the catch turns into false.
                if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToEC2())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        job = new Ec2RestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToAzure())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        job = new AzureRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToGoogleCloudEngine())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        job = new VmGceRestoreTask(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToVirtualDisk())
                {
                    job = new VmVirtualDiskRestoreTask(ez as RestoreVirtualMachinesToCloudPlan);
                }
            }
            else if (ez is RestoreDiskImageTestPlan)
            {
                if ((ez as RestoreDiskImageTestPlan).IsRemoteRestore)
                {
                    job = new RemoteDiskImageRestoreJob(ez as RestoreDiskImageTestPlan);
                }
                else
                {
                    job = new RestoreDiskImageTest(ez as RestoreDiskImageTestPlan);
                }
            }
            else if (ez is RestoreDiskImagePlan)
            {
                // DIRECT_UPLOAD is tested before the cloud targets, so it takes precedence over
                // them. RESTORE_TO_DIRECTORY is tested only after them, and any other case runs
                // DiskImageRestoreTask.
                if ((ez as RestoreDiskImagePlan).DiskImageRestoreType == DiskImageRestoreTypeEnum.DIRECT_UPLOAD)
                {
                    job = new DiskImageFileLevelRestore(ez as RestoreDiskImagePlan);
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToEC2())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        job = new Ec2RestoreTask(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToAzure())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        job = new AzureRestoreStep(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToGoogleCloudEngine())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        job = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        job = new GceRestoreStep(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((ez as RestoreDiskImagePlan).DiskImageRestoreType == DiskImageRestoreTypeEnum.RESTORE_TO_DIRECTORY)
                {
                    job = new VmwareRestoreStep(ez as RestoreDiskImagePlan);
                }
                else
                {
                    job = new DiskImageRestoreTask(ez as RestoreDiskImagePlan);
                }
            }
            else if (ez is CloudVMRestoreEC2Plan)
            {
                job = new CloudVMRestoreEC2Runner(ez as CloudVMRestoreEC2Plan);
            }
            else if (ez is BaseCloudBackupPlan)
            {
                job = new CloudToLocalPlanEngine(ez as BaseCloudBackupPlan);
            }
            else if (ez is BackupVirtualMachinesESXiPlan)
            {
                job = new VmBackupTask(ez as BackupVirtualMachinesESXiPlan);
            }
            else if (ez is BackupVirtualMachinesHyperVPlan)
            {
                job = new HyperVBackupTask(ez as BackupVirtualMachinesHyperVPlan);
            }
            else if (ez is global::TorbeRo.Backup.Engine.Plan.Plan)
            {
                job = new FileBackupWorker(ez as global::TorbeRo.Backup.Engine.Plan.Plan);
            }
            else if (ez is BackupDatabasePlan)
            {
                // Only the SQL Server, Oracle backup and Oracle RMAN jobs take the backup type
                // chosen from the switches; other jobs learn the mode only through SetRunContext.
                job = new SqlServerBackup(ez as BackupDatabasePlan);
                (job as SqlServerBackup).BackupType = backupType;
            }
            else if (ez is BackupPostgreSQLPlan)
            {
                job = new PostgreSqlBackupOperation(ez as BackupPostgreSQLPlan);
            }
            else if (ez is RestorePlan)
            {
                job = new RestoreExecutor(ez as RestorePlan);
            }
            else if (ez is BackupExchangePlan)
            {
                job = new ExchangeBackupEngine(ez as BackupExchangePlan);
            }
            else if (ez is BackupSystemImagePlan)
            {
                job = new SystemImageBackupTask(ez as BackupSystemImagePlan);
            }
            else if (ez is RestoreDatabaseFilesPlan || ez is RestoreDatabasePlan)
            {
                job = new DatabaseRestoreWorker(ez as BackupPlan);
            }
            else if (ez is RestoreVirtualMachinesESXiPlan)
            {
                job = new EsxiVmRestoreTask(ez as RestoreVirtualMachinesESXiPlan);
            }
            else if (ez is ConsistencyCheckPlan)
            {
                job = new ConsistencyCheckEngine(ez as ConsistencyCheckPlan);
            }
            else if (ez is BackupDiskImagePlan)
            {
                job = new DiskImageBackupTask(ez as BackupDiskImagePlan);
            }
            else if (ez is OracleDatabaseBackupPlan)
            {
                job = new OracleDatabaseBackup(ez as OracleDatabaseBackupPlan);
                (job as OracleDatabaseBackup).BackupType = oracleBackupType;
            }
            else if (ez is OracleRmanPlan)
            {
                job = new OracleRestoreTask(ez as OracleRmanPlan);
                (job as OracleRestoreTask).SetBackupType(oracleBackupType);
            }
            else if (ez is CloudVMBackupEC2Plan)
            {
                job = new CloudVMBackupEc2Job(ez as CloudVMBackupEC2Plan);
            }
            else
            {
                throw new NotImplementedException();
            }

            job.SetRunContext(startOptions);

            // For a GFS run, jobs that are CloudBackupEngine take the GFS value as the job to run.
            // Other jobs only log it.
            switch (startOptions.GetMode())
            {
                case PlanStartMode.RUN_GFS_JOB:
                    {
                        var asGfsTask = job as CloudBackupEngine;
                        if (asGfsTask != null)
                        {
                            asGfsTask.GfsJobName = startOptions.GetGfsValue();
                        }
                        Logger.Info(LocalResource.VALUE__ID10, startOptions.GetGfsValue());
                    }

                    break;
            }

            // This applies whenever the full switch was given, even if a later switch changed the
            // mode. CloudBackupEngine jobs get IsGfsJobSelected set, and the notice is logged for
            // every job type.
            if (isFullBackup)
            {
                var asFullBackupTask = job as CloudBackupEngine;
                if (asFullBackupTask != null)
                {
                    asFullBackupTask.IsGfsJobSelected = true;
                }
                Logger.Notice(LocalResource.VALUE__ID11);
            }

            // restartFailed is true only when the restart-failed switch was given. The finally
            // block disposes the job after Run returns.
            job.SetStartDeferred(restartFailed);

            return job.Run();
        }
        catch (Exception ex)
        {
            // The event-log write has its own try with an empty catch, so a failure to write the
            // entry cannot replace the original exception, and the console and log output still
            // follow.
            try
            {
                var message = new System.Text.StringBuilder();
                message.AppendFormat(LocalResource.VALUE__ID17, String.Join(",", args));
                message.AppendLine();
                message.AppendFormat("{0}: {1}", ex.GetType().ToString(), ex.Message);
                message.AppendLine();
                message.AppendFormat("{0}", ex.StackTrace);
                message.AppendLine();

                EventLog.WriteEntry(EngineSettings.GetEventlogSource(), message.ToString(), EventLogEntryType.Error);
            }
            catch
            {
            }

            Console.WriteLine(LocalResource.VALUE__ID18);
            Logger.Error(LocalResource.VALUE__ID19, ex);

            return false;
        }
        finally
        {
            // Runs on every exit, early returns included: the job is disposed if one was created,
            // the bandwidth handler and registration are removed if a plan was loaded, and
            // ExecutionCleanup completes last.
            if (job != null)
            {
                job.Dispose();
            }

            if (ez != null)
            {
                try
                {
                    Logger.Notice(LocalResource.VALUE__ID20);
                    BandwidthMonitor.RemoveBandwidthChangedHandler(OnBandwidthChanged);
                    BandwidthMonitor.UnregisterPlan(ez.ID.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Warn(LocalResource.VALUE__ID20, ex);
                }
            }

            ExecutionCleanup.GetInstance().Complete();
        }
    }

    /// <summary>
    /// Only fires while the plan is registered, so ez is already loaded; the new settings replace
    /// the engine's current limit.
    /// </summary>
    private void OnBandwidthChanged(object sender, BandwidthChangedEventArgs args)
    {
        Logger.Info(LocalResource.VALUE__ID12, ez.ID, args.GetSettings().ToString());
        EngineSettings.Instance.SetCurrentBandwidthLimit(args.GetSettings());
    }

    /// <summary>
    /// ExceptionObject need not be an Exception. Such an object is logged as is and wrapped in a
    /// new Exception carrying its ToString text, and the result becomes the job's fatal error when
    /// a job exists.
    /// </summary>
    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        Exception ex;
        if (args.ExceptionObject as Exception != null)
        {
            Logger.Error(string.Format(LocalResource.VALUE__ID13, args.IsTerminating), args.ExceptionObject as Exception);
            ex = args.ExceptionObject as Exception;
        }
        else
        {
            Logger.Error(LocalResource.VALUE__ID14, args.ExceptionObject, args.IsTerminating);
            ex = new Exception(args.ExceptionObject.ToString());
        }

        if (job != null)
        {
            job.SetFatalError(ex);
        }
    }

    /// <summary>
    /// Attached both to Application.ThreadException and through ThreadErrorRegistrar.
    /// </summary>
    private void OnThreadException(object sender, ThreadExceptionEventArgs args)
    {
        Logger.Error(LocalResource.VALUE__ID15, args.Exception);

        if (job != null)
        {
            job.SetFatalError(args.Exception);
        }
    }
}
