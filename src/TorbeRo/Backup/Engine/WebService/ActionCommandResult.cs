/*
 * Result of a command or reported item; OK, Success and Succeeded are distinct values.
 */
namespace TorbeRo.Backup.Engine.WebService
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
