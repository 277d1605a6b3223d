using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The run's cancel token (BackupRunner2.CancelToken).</summary>
    public class RunCancelToken : CancellationState
    {
    }
}
