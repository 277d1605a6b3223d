using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A stored file that must be brought online (thawed) before it can be read, and released
    /// after.
    /// </summary>
    public interface IRemoteSession
    {
        void KJ(ICancelable cancel, object progress);

        void Cleanup(ICancelable cancel, object progress);

        void Close(ICancelable cancel, object progress);

        void FreezeBack(ICancelable cancel, object progress);

        bool IsFileFrozen(ICancelable cancel, object progress);

        void RestoreRetryUntilNotLocked(ICancelable cancel);
    }
}
