/*
 * Runs a disk image restore on a remote cloud instance and follows it from this machine.
 * RunBackupWork checks the remote prefix, reuses saved remote execution parameters if their
 * instance still answers, or else starts a new remote restore. It saves those parameters, then
 * polls through WaitForRemoteCompletion, which copies each remote status into the plan and local
 * status via UpdateRestoreStatus. The saved parameters are deleted after polling and on any
 * exception. ResolveFinalStatus later derives the result from the status that polling stored on
 * the plan.
 */
using System;
using System.Threading;

using TorbeRo.Base;
using TorbeRo.Base.Arguments;
using CbfsDriver;
using TorbeRo.CommonPC;
using TorbeRo.Backup.BackupService.Properties;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.DiskImage.RemoteRestore;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;

internal class RemoteDiskImageRestoreJob : CloudRestoreEngine {
    /// <summary>
    /// Compared against a count of consecutive polls on which the instance is not alive; it equals
    /// minutes only when GetDelay returns 60 seconds.
    /// </summary>
    const int REBOOT_TIMEOUT_MINS = 20;

    readonly RestoreDiskImagePlanBase _plan;
    public RemoteDiskImageRestoreJob(RestoreDiskImagePlanBase plan) : base(plan) {
        // Typed reference to the plan; UpdateRestoreStatus stores each remote status on it.
        _plan = plan; 
    }

    /// <summary>
    /// Entry point to run disk image restore
    /// </summary>
    protected override void RunBackupWork() {
        try {
            //check input args pre-requesites
            Preconditions();

            //prepare remote script
            var endPoint =
              string.Format(Resource.strEndpointFileTemplate,
                EngineSettings.MBSEndpointBase);
            Logger.Info(Resource.strGattestinSruebelnfile, endPoint);

            var plan = (RestoreDiskImagePlanBase) Plan();
       
            var agent = RemoteRestoreFactory.Create(plan, new RemoteRestoreContext(CancelToken));

            // Parameters saved by an earlier run; if there are none, or their instance no longer
            // answers, a new remote restore is started, otherwise polling resumes on the existing
            // instance.
            var remoteParams = RemoteExecParams.GetRemoteExecuteParams(Plan());
            if (remoteParams == null || !agent.IsInstanceAlive(remoteParams)) {
                remoteParams = agent.StartRemoteRestore();
            }

            // Saved before polling starts, so a later run that reads them takes the reuse branch
            // above.
            remoteParams.SaveRemoteExecuteParams(Plan());

            PollOutcome checkStatus = WaitForRemoteCompletion(agent, remoteParams);

            // Removed whatever the outcome; the catch blocks below remove them again when an
            // exception escapes.
            RemoteExecParams.DeleteRemoteExecParams(Plan());

            //wait a couple of minutes for instance to reboot and configure all its OS bits
            Thread.Sleep(TimeSpan.FromMinutes(1));

            // On cancel the instance is reverted and OperationCanceledException is thrown; the
            // catch below turns it into mode Canceled without rethrowing.
            if (checkStatus == PollOutcome.Cancelled) {//cancel physical instance restore
                agent.RevertInstance(remoteParams);
                throw new OperationCanceledException();
            }

            if (checkStatus == PollOutcome.Failed) {
                throw new DiskImageFatalException(string.Format(Resource.strSuccesfulRebootOfInstance,
                    remoteParams.InstanceId));
            }
            // CompleteRestore and the report also need Plan().Status, which is set only when the
            // agent returned a status during polling.
            if (checkStatus == PollOutcome.Completed && Plan().Status != null) {
                agent.CompleteRestore(remoteParams);

                //generate report for successful restore
                var item =
                    new OperationReport(
                        Connection(), Plan().Status.Description, OperationTypes.Restore,
                        string.Empty,
                        Plan().Status.UploadedFileSize,
                        Plan().ID, DateTime.UtcNow, (int) Plan().Status.ElapsedTime.TotalSeconds);
                ErrorReporter.Send(item);
            }
        }
        catch (OperationCanceledException ex) {
            // Cancellation ends the run without an error; the status mode becomes Canceled.
            Logger.Debug(ex);
            Status().Mode = ExecutionStatus.Canceled;
            RemoteExecParams.DeleteRemoteExecParams(Plan());
            return;
        }
        catch (Exception ex) {
            // Deleting the parameters before rethrowing means the next run starts a new remote
            // restore instead of reusing this instance.
            Logger.Error(ex);
            RemoteExecParams.DeleteRemoteExecParams(Plan());
            throw;
        }
    }

    void Preconditions() {
        if (String.IsNullOrEmpty(_plan.RemoteRestorePrefix)) {
            throw new DiskImageFatalException(Resource.strNoRemotePrefix);
        }
    }

    protected internal enum PollOutcome {
        Completed = 0,
        Cancelled = 1,
        Failed = 2
    }

    /// <summary>
    /// Polls until the remote restore stops running. throttleCount counts consecutive polls on
    /// which the instance is not alive and resets when it answers. The 21st consecutive dead poll
    /// returns Failed; with a 60 second delay that is about 21 minutes. A status check that throws
    /// is only logged, and isRunning keeps its previous value.
    /// </summary>
    protected internal PollOutcome WaitForRemoteCompletion(IRemoteRestoreSession agent, RemoteExecParams hostParams) {
        // Starts true so a status check that throws on the first poll still leads to a liveness
        // check and another poll.
        bool isRunning = true;

        uint throttleCount = 0;
        do {
            try {
                isRunning = UpdateRestoreStatus(agent, hostParams);
                // StopRestore is called only on this path; the cancel check at the end of the loop
                // returns Cancelled without stopping the remote restore.
                if (CancelToken != null && CancelToken.Cancelled) {
                    agent.StopRestore(hostParams);
                    return PollOutcome.Cancelled;
                }
            }
            catch (Exception ex) {
                Logger.Error(Resource.strErrorCheckingPlanStatus, ex);
            }

            // Liveness is checked and the delay taken only while the restore is running; once a
            // status reports not running the loop ends without sleeping.
            if (isRunning) {
                if (false == agent.IsInstanceAlive(hostParams)) {
                    throttleCount++;
                    if (throttleCount > REBOOT_TIMEOUT_MINS) {
                        return PollOutcome.Failed;
                    }

                    Logger.Debug("REBOOT:{0}", throttleCount, REBOOT_TIMEOUT_MINS);
                }
                else {
                    throttleCount = 0;
                }

                Thread.Sleep(TimeSpan.FromSeconds(agent.GetDelay()));
            }
            if (CancelToken != null && CancelToken.Cancelled) {
                return PollOutcome.Cancelled;
            }
        } while (isRunning);

        return PollOutcome.Completed;
    }

    /// <summary>
    /// Returns the remote IsRunning flag; when the agent returns no status, the local status is
    /// marked Running with a checking description and true is returned, so polling continues.
    /// </summary>
    bool UpdateRestoreStatus(IRemoteRestoreSession agent, RemoteExecParams remoteParams) {
        bool isRunning = true;
        var status = agent.GetPreciseRestoreStatus(remoteParams);
        if (status != null) {
            Logger.Info(Resource.strRestoreStarted, status.Mode, status.Description, status.Speed,
                status.BytesSent);
            if (status.Error != null) {
                Logger.Info(Resource.strErrorDuringRestora, status.Error.Message);
            }

            status.NoRecalcSpeedOnUpdate = true;
            // The remote status is adopted as the local status, so its plan ID is replaced with
            // this plan's ID.
            status.PlanID = _plan.ID;
            if (String.IsNullOrEmpty(status.PlanFolder)) {
                // Filled only when the remote status left the folder empty.
                status.PlanFolder = Resource.strTempSlpanefordlt; //default value
            }
            
            // InstanceNameChanged is mapped to Running, so it never becomes the mode that
            // ResolveFinalStatus returns.
            if (status.Mode == ExecutionStatus.InstanceNameChanged) {
                status.Mode = ExecutionStatus.Running;                 
            }         
            
            // Stored on the plan and set as the engine status; the Completed branch and
            // ResolveFinalStatus read mode, error and sizes from Plan().Status.
            _plan.Status = status;
            SetStatus(status);

            Status().SaveAlways();
            isRunning = status.IsRunning;
        }
        else {
            Status().Mode = ExecutionStatus.Running;
            Status().Description = Resource.strStatusChecking;
            Status().SaveAlways();
            Logger.Info(Resource.strCheckingStatus);
        }
        return isRunning;
    }

    protected virtual int GfsJobName() {
        return 30;
    }

    /// <summary>
    /// Check disk image restore status
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool copyFailed, out BaseError warning) {
        // Cancellation takes precedence, then a missing plan or status gives Error; otherwise the
        // last remote mode is returned with its error as the warning.
        warning = null;

        if (CancelToken != null && CancelToken.Cancelled) {
            return ExecutionStatus.Canceled;
        }

        if (Plan() == null || Plan().Status == null) {
            return ExecutionStatus.Error; // unknown status
        }

        if (Plan().Status.Error != null) {
            warning = Plan().Status.Error;
        }
        return Plan().Status.Mode;
    }

    /// <summary>
    /// Both notification hooks are left empty, so this job sends no email or SMTP notification
    /// through them.
    /// </summary>
    protected override void SendEmailNotification() {
    }

    protected override void SendSmtpNotification() {
    }

    protected override string GetEventLogMessage() {
        return DiskImageRestore.BuildReport(Plan(), Status(), GetBackupStatusText());
    }
}
