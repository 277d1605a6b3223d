/*
 * Adds no members of its own; the cancel flag and progress reporting come from CancellationState.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public class CancelableHandle : CancellationState
    {
    }
}
