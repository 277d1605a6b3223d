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

/// <summary>
/// Parses switches, loads the plan named by the first remaining argument, picks the matching job,
/// takes the per-plan mutex and runs the job. Setup is always undone in the finally block.
/// </summary>
class BackupRunner
{
    private BackupRunner2 eZ;
    private BasePlan ez;
    private PlanStatus FA;

    /// <summary>
    /// Builds a readable start mode for the start log line. A failed-restart mode wins for every
    /// plan type. The type checks run from more specific to less, so Oracle plans are tested before
    /// the general BaseBackupPlan. Any unmapped mode falls back to the enum name.
    /// </summary>
    private string GetStartModeDescription(BasePlan c, PlanStartMode d)
    {
        if (d == PlanStartMode.TAKE_FAILED_BACKUP_NOW)
        {
            return LocalResource.VALUE__ID23;
        }

        if (c is BackupDatabasePlan)
        {
            switch (d)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    return LocalResource.VALUE__ID24;
                case PlanStartMode.START_DIFFERENTIAL_UPLOAD_NOW:
                    return LocalResource.VALUE__ID25;
                case PlanStartMode.START_LOG_BACKUP_NOW:
                    return LocalResource.VALUE__ID26;
                default:
                    return d.ToString();
            }
        }

        if (c is global::TorbeRo.Backup.Engine.Plan.Plan)
        {
            switch (d)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    // For file plans, a scheduled run is described by whether the plan uses
                    // differential upload.
                    return ((global::TorbeRo.Backup.Engine.Plan.Plan)c).UseDifferentialUpload 
                        ? LocalResource.VALUE__ID27 
                        : LocalResource.VALUE__ID28;

                case PlanStartMode.TAKE_FULL_BACKUP_NOW:
                    return LocalResource.VALUE__ID28;
                default:
                    return d.ToString();
            }
        }

        if (c is OracleDatabaseBackupPlan)
        {
            return d.ToString();
        }

        if (c is BaseBackupPlan)
        {
            switch (d)
            {
                case PlanStartMode.UPDATE_BY_SCHEDULE:
                    return LocalResource.VALUE__ID27;
                case PlanStartMode.TAKE_FULL_BACKUP_NOW:
                    return LocalResource.VALUE__ID24;
                default:
                    return d.ToString();
            }
        }

        if (d == PlanStartMode.UPDATE_BY_SCHEDULE)
        {
            return LocalResource.VALUE__ID29;
        }

        return d.ToString();
    }

    public bool RunPlan(string[] c)
    {
        try
        {
            var d = false;
            // A run with no switches is a scheduled update. Each switch found below replaces the
            // start options, so when several are given the last block checked wins, and a GFS job
            // overrides all the others. The full flag, the restart flag and the two backup types
            // are kept apart and survive later overrides.
            var e = new StartOptions(PlanStartMode.UPDATE_BY_SCHEDULE);
            var f = BackupType.FULL;
            var h = OracleBackupType.FULL;
            bool i = false;
            var j = new List<string>(c);

            // Each switch is removed once found, so that only positional arguments remain: the
            // plan id, then an optional settings folder.
            if (j.Contains(BasePlan.FullParameterSwitch))
            {
                j.Remove(BasePlan.FullParameterSwitch);
                d = true;
                e = new StartOptions(PlanStartMode.TAKE_FULL_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.RestartFailedSwitch))
            {
                j.Remove(BasePlan.RestartFailedSwitch);
                i = true;
                e = new StartOptions(PlanStartMode.TAKE_FAILED_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.Incremental0BackupSwitch))
            {
                j.Remove(BasePlan.Incremental0BackupSwitch);
                h = OracleBackupType.LV0_INCREMENTAL;
                e = new StartOptions(PlanStartMode.START_INCREMENTAL_BACKUP_0_NOW);
            }

            if (j.Contains(BasePlan.DiffBackupSwitch))
            {
                j.Remove(BasePlan.DiffBackupSwitch);
                f = BackupType.DIFFERENTIAL;
                h = OracleBackupType.DIFFERENTIAL;
                e = new StartOptions(PlanStartMode.START_DIFFERENTIAL_UPLOAD_NOW);
            }

            if (j.Contains(BasePlan.TLogBackupSwitch))
            {
                j.Remove(BasePlan.TLogBackupSwitch);
                // A log-backup switch also sets the Oracle type to LV1, overriding an earlier
                // incremental-0 or differential choice.
                f = BackupType.TLOG;
                h = OracleBackupType.LV1;
                e = new StartOptions(PlanStartMode.START_LOG_BACKUP_NOW);
            }

            if (j.Contains(BasePlan.GFSJobBackupSwitch))
            {
                string gfsJobType = null;
                int index = j.IndexOf(BasePlan.GFSJobBackupSwitch);
                // The value after the GFS switch is optional. If the switch is last, gfsJobType
                // stays null and only the switch is removed. The value is removed first so that
                // the switch's index is still valid.
                if (index >= 0 && (index + 1) < j.Count)
                {
                    gfsJobType = j[index + 1];
                    j.RemoveAt(index + 1);
                }
                j.RemoveAt(index);
                e = new StartOptions(PlanStartMode.RUN_GFS_JOB);
                e.SetGfsValue(gfsJobType);
            }

            // With no plan id left there is nothing to load. This returns before logging or status
            // setup has started.
            if (j.Count == 0)
            {
                Logger.Error(LocalResource.VALUE__ID0);
                Console.WriteLine(LocalResource.VALUE__ID1);

                return false;
            }

            StartupInitializer.Initialize();
            ProcessDefaults.Apply();

            // The second positional argument replaces the settings folder before
            // EngineSettings.Instance is read below.
            if (j.Count > 1)
            {
                EngineSettings.DefaultSettingsFolder = j[1];
            }

            TordaFenLogger.InMemoryEventListSize = EngineSettings.Instance.LogInMemoryEventListSize;
            TordaFenLogger.LogFileName = EngineSettings.TaskSchedulerLogFileName;

            EngineSettings.UIInitWaitNoMoreRequired();
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Application.ThreadException += OnThreadException;
            ThreadErrorRegistrar.Register(OnThreadException);

            // From here ez may be set, so the finally block will unregister bandwidth for it.
            ez = LicenseValidator.LoadPlan(j[0]);

            BandwidthMonitor.Publish(new StatusMessageEvent(String.Format(LocalResource.VALUE__ID2, ez.ID), CallBackEventTypes.Info, true));

            // The roll-backup limit is set before Start and then reset to -1 afterwards. The plan
            // log file name must be set before Start so that logging goes to the per-plan file.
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
            FA = new PlanStatus(ez.ID);
            FA.SetEngineMode();
            FA.Save(ExecutionStatus.STARTING);

            Logger.Info(LocalResource.VALUE__ID3);
            Logger.Info(LocalResource.VALUE__ID4, EngineSettings.ProductName, 
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            if (ez != null)
            {
                Logger.Info(LocalResource.VALUE__ID5, ez.Name, ez.ID, ez.GetType().Name, GetStartModeDescription(ez, e.GetMode()));
            }

            // A plan without a usable connection is marked FAILED with an account error. It then
            // throws, so the outer handler also writes an event log entry.
            if (ez.GetActualConnection() == null)
            {
                FA = new PlanStatus(ez.ID);
                FA.Error = new AccountNotDefinedError();
                FA.Save(ExecutionStatus.FAILED);

                throw new AccountNotDefinedException();
            }

            var t = new BandwidthPlanSettings
            {
                PlanId = ez.ID.ToString(),
                PlanConnectionType = PlanConnectionType.Cloud
            };

            // Hybrid plans, and connections of the cloud type listed here, are registered as local
            // so that bandwidth limits are applied as local traffic.
            if (ez.IsHybrid() ||
                ByteEncoder.IsIn(ez.GetActualConnection().CloudType, new object[] { LocalResource.VALUE__ID21 }))
            {
                t.PlanConnectionType = PlanConnectionType.Local;
            }

            // The limit returned at registration is applied at once; later changes arrive through
            // OnBandwidthChanged until the handler is removed in finally.
            var r = BandwidthMonitor.RegisterPlan(t);

            BandwidthMonitor.AddBandwidthChangedHandler(OnBandwidthChanged);
            EngineSettings.Instance.SetCurrentBandwidthLimit(r);

            if (!string.IsNullOrEmpty(EngineSettings.Instance.MBSEndpoint))
            {
                Logger.Info(LocalResource.VALUE__ID16, EngineSettings.Instance.MBSEndpoint);
            }

            Logger.Debug(LocalResource.VALUE__ID6, Thread.CurrentThread.CurrentUICulture, Thread.CurrentThread.CurrentCulture);

            BackupRunner2.SetPlanFlag(ez);

            MutexHelper.Acquire(ez.GetPlanIsRunningMutexPath());

            // A plan the license does not allow throws here after the mutex is taken; cleanup
            // still runs in finally.
            if (!LicenseValidator.IsAllowed(ez))
            {
                throw new NotImplementedException(LocalResource.VALUE__ID8);
            }

            // The order of these checks matters: a plan that is an instance of several tested
            // types gets the first matching branch. Restore-to-cloud VM plans are checked before
            // disk image plans because of the relation noted on the next branch.
            if (ez is VmFileLevelRestorePlan)
            {
                eZ = new VmFileLevelRestoreTask(ez as VmFileLevelRestorePlan);
            }
            else if (ez is RestoreVirtualMachinesToCloudPlan) //Should be here due to RestoreDiskImageToCloudPlan
            {
                if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToEC2())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        eZ = new Ec2RestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToAzure())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        eZ = new AzureRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToGoogleCloudEngine())
                {
                    if ((ez as RestoreVirtualMachinesToCloudPlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                    else
                    {
                        eZ = new VmGceRestoreTask(ez as RestoreVirtualMachinesToCloudPlan);
                    }
                }
                else if ((ez as RestoreVirtualMachinesToCloudPlan).IsRestoreToVirtualDisk())
                {
                    eZ = new VmVirtualDiskRestoreTask(ez as RestoreVirtualMachinesToCloudPlan);
                }
            }
            else if (ez is RestoreDiskImageTestPlan)
            {
                if ((ez as RestoreDiskImageTestPlan).IsRemoteRestore)
                {
                    eZ = new RemoteDiskImageRestoreJob(ez as RestoreDiskImageTestPlan);
                }
                else
                {
                    eZ = new RestoreDiskImageTest(ez as RestoreDiskImageTestPlan);
                }
            }
            else if (ez is RestoreDiskImagePlan)
            {
                // Direct upload is checked before the cloud targets, so such plans never reach the
                // EC2, Azure or GCE jobs.
                if ((ez as RestoreDiskImagePlan).DiskImageRestoreType == DiskImageRestoreTypeEnum.DIRECT_UPLOAD)
                {
                    eZ = new DiskImageRestore2(ez as RestoreDiskImagePlan);
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToEC2())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        eZ = new Ec2RestoreTask(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToAzure())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        eZ = new AzureRestoreStep(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((ez as RestoreDiskImagePlan).IsRestoreToGoogleCloudEngine())
                {
                    if ((ez as RestoreDiskImagePlan).IsRemoteRestore)
                    {
                        eZ = new RemoteDiskImageRestoreJob(ez as RestoreDiskImagePlan);
                    }
                    else
                    {
                        eZ = new GceRestoreStep(ez as RestoreDiskImagePlan);
                    }
                }
                else if ((int) (ez as RestoreDiskImagePlan).DiskImageRestoreType == (int) DiskImageRestoreTypeEnum.RESTORE_TO_DIRECTORY)
                {
                    eZ = new VmwareRestoreStep(ez as RestoreDiskImagePlan);
                }
                else
                {
                    eZ = new DiskImageRestoreTask(ez as RestoreDiskImagePlan);
                }
            }
            else if (ez is CloudVMRestoreEC2Plan)
            {
                eZ = new CloudVMRestoreEC2Runner(ez as CloudVMRestoreEC2Plan);
            }
            else if (ez is BaseCloudBackupPlan)
            {
                eZ = new CloudToLocalPlanEngine(ez as BaseCloudBackupPlan);
            }
            else if (ez is BackupVirtualMachinesESXiPlan)
            {
                eZ = new VmBackupTask(ez as BackupVirtualMachinesESXiPlan);
            }
            else if (ez is BackupVirtualMachinesHyperVPlan)
            {
                eZ = new HyperVBackupTask(ez as BackupVirtualMachinesHyperVPlan);
            }
            else if (ez is global::TorbeRo.Backup.Engine.Plan.Plan)
            {
                eZ = new FileBackupWorker(ez as global::TorbeRo.Backup.Engine.Plan.Plan);
            }
            else if (ez is BackupDatabasePlan)
            {
                eZ = new SqlServerBackup(ez as BackupDatabasePlan);
                (eZ as SqlServerBackup).BackupType = f;
            }
            else if (ez is BackupPostgreSQLPlan)
            {
                eZ = new PostgreSqlBackupOperation(ez as BackupPostgreSQLPlan);
            }
            else if (ez is RestorePlan)
            {
                eZ = new RestoreExecutor(ez as RestorePlan);
            }
            else if (ez is BackupExchangePlan)
            {
                eZ = new ExchangeBackupEngine(ez as BackupExchangePlan);
            }
            else if (ez is BackupSystemImagePlan)
            {
                eZ = new SystemImageBackupTask(ez as BackupSystemImagePlan);
            }
            else if (ez is RestoreDatabaseFilesPlan || ez is RestoreDatabasePlan)
            {
                // Both restore plan kinds are passed as BackupPlan. The shared job handles either
                // one.
                eZ = new DatabaseRestoreWorker(ez as BackupPlan);
            }
            else if (ez is RestoreVirtualMachinesESXiPlan)
            {
                eZ = new EsxiVmRestoreTask(ez as RestoreVirtualMachinesESXiPlan);
            }
            else if (ez is ConsistencyCheckPlan)
            {
                eZ = new ConsistencyCheckEngine(ez as ConsistencyCheckPlan);
            }
            else if (ez is BackupDiskImagePlan)
            {
                eZ = new DiskImageBackupTask(ez as BackupDiskImagePlan);
            }
            else if (ez is OracleDatabaseBackupPlan)
            {
                eZ = new OracleDatabaseBackup(ez as OracleDatabaseBackupPlan);
                (eZ as OracleDatabaseBackup).BackupType = h;
            }
            else if (ez is OracleRmanPlan)
            {
                eZ = new OracleRestoreTask(ez as OracleRmanPlan);
                (eZ as OracleRestoreTask).SetBackupType(h);
            }
            else if (ez is CloudVMBackupEC2Plan)
            {
                eZ = new CloudVMBackupEc2Job(ez as CloudVMBackupEC2Plan);
            }
            else
            {
                // Plan types not listed above are refused here, after the mutex has been taken.
                throw new NotImplementedException();
            }

            eZ.SetRunContext(e);

            // For a GFS run, jobs that are CloudBackupEngine take the GFS value as the job to run.
            // Other jobs only log it.
            switch (e.GetMode())
            {
                case PlanStartMode.RUN_GFS_JOB:
                    {
                        var asGfsTask = eZ as CloudBackupEngine;
                        if (asGfsTask != null)
                        {
                            asGfsTask.GfsJobName = e.GetGfsValue();
                        }
                        Logger.Info(LocalResource.VALUE__ID10, e.GetGfsValue());
                    }

                    break;
            }

            // The full switch only affects CloudBackupEngine jobs. For other jobs only the start
            // mode recorded earlier reflects it.
            if (d)
            {
                var asFullBackupTask = eZ as CloudBackupEngine;
                if (asFullBackupTask != null)
                {
                    asFullBackupTask.IsGfsJobSelected = true;
                }
                Logger.Notice(LocalResource.VALUE__ID11);
            }

            // The restart-failed switch makes the job start deferred.
            eZ.SetStartDeferred(i);

            return eZ.Run();
        }
        catch (Exception q)
        {
            // Writing to the event log can itself fail, for example when the source cannot be
            // used. That failure is swallowed so the console and logger report still happen and
            // false is returned.
            try
            {
                var r = new System.Text.StringBuilder();
                r.AppendFormat(LocalResource.VALUE__ID17, String.Join(",", c));
                r.AppendLine();
                r.AppendFormat("{0}: {1}", q.GetType().ToString(), q.Message);
                r.AppendLine();
                r.AppendFormat("{0}", q.StackTrace);
                r.AppendLine();

                EventLog.WriteEntry(EngineSettings.GetEventlogSource(), r.ToString(), EventLogEntryType.Error);
            }
            catch
            {
            }

            Console.WriteLine(LocalResource.VALUE__ID18);
            Logger.Error(LocalResource.VALUE__ID19, q);

            return false;
        }
        finally
        {
            // The job is disposed before the bandwidth handler is removed. Both steps run on
            // success, on failure and on an early return.
            if (eZ != null)
            {
                eZ.Dispose();
            }

            // Unregistering is done only when a plan was loaded. Errors are logged as warnings so
            // that the final cleanup still runs.
            if (ez != null)
            {
                try
                {
                    Logger.Notice(LocalResource.VALUE__ID20);
                    BandwidthMonitor.RemoveBandwidthChangedHandler(OnBandwidthChanged);
                    BandwidthMonitor.UnregisterPlan(ez.ID.ToString());
                }
                catch (Exception s)
                {
                    Logger.Warn(LocalResource.VALUE__ID20, s);
                }
            }

            ExecutionCleanup.GetInstance().Complete();
        }
    }

    /// <summary>
    /// Applies limit changes pushed for this plan to the engine settings while the run is active.
    /// </summary>
    private void OnBandwidthChanged(object c, BandwidthChangedEventArgs d)
    {
        Logger.Info(LocalResource.VALUE__ID12, ez.ID, d.GetSettings().ToString());
        EngineSettings.Instance.SetCurrentBandwidthLimit(d.GetSettings());
    }

    /// <summary>
    /// Records exceptions from any thread on the job so the run can end as failed. Non-Exception
    /// objects are wrapped with their text. Before a job exists, they are only logged.
    /// </summary>
    private void OnUnhandledException(object c, UnhandledExceptionEventArgs d)
    {
        Exception ex;
        if (d.ExceptionObject as Exception != null)
        {
            Logger.Error(string.Format(LocalResource.VALUE__ID13, d.IsTerminating), d.ExceptionObject as Exception);
            ex = d.ExceptionObject as Exception;
        }
        else
        {
            Logger.Error(LocalResource.VALUE__ID14, d.ExceptionObject, d.IsTerminating);
            ex = new Exception(d.ExceptionObject.ToString());
        }

        if (eZ != null)
        {
            eZ.SetFatalError(ex);
        }
    }

    /// <summary>
    /// Windows Forms and registered thread errors go to the job in the same way as unhandled
    /// exceptions.
    /// </summary>
    private void OnThreadException(object c, ThreadExceptionEventArgs d)
    {
        Logger.Error(LocalResource.VALUE__ID15, d.Exception);

        if (eZ != null)
        {
            eZ.SetFatalError(d.Exception);
        }
    }
}
