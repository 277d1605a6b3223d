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
        error,
        skipped,
        uploaded,
        warning
    }
}
