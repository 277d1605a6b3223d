/*
 * Read-only pair for forcing a full backup: whether the diff-size condition applies, and its
 * value.
 */
namespace TorbeRo.Backup.Engine
{
    public interface IFullSchedule
    {
        bool ForceFullApplyDiffSizeCondition { get; }

        long ForceFullDiffSizeCondition { get; }
    }
}
