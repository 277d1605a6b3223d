namespace TorbeRo.Backup.Engine.Cloud.Operation
{
    public enum OperationStatus
    {
        Canceled,
        Complete,
        DataProgress,
        Done,
        Done_successfully,
        Done_with_errors,
        Done_without_action,
        Error,
        Failed,
        Finished,
        None,
        Pending,
        Processing,
        Skipped,
        Succeed,
        Success,
        Warning,
        completed,
        skipped,
        uploaded,
        warning,
        // The error trackers (EngineErrorTracker, CloudToLocalPlanEngine) read as error what the runners complete as Failed.
        error = Failed
    }
}
