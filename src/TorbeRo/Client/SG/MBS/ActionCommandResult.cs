namespace TorbeRo.Client.SG.MBS
{
    public enum ActionCommandResult
    {
        Canceled,
        Error,
        Failed,
        NotStarted,
        OK,
        Succeeded,
        Success,
        TimedOut,
        Warning
    }
}
