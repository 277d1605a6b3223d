/*
 * Result of a command or item; VM notifications set Succeeded or Failed.
 */
namespace TorbeRo.Client.SG.MBS
{
    public enum ActionCommandResult
    {
        None,
        NotStarted,
        OK,
        Success,
        Succeeded,
        Warning,
        Error,
        Failed,
        Canceled,
        TimedOut
    }
}
