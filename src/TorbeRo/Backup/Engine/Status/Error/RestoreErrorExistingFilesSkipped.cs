namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>A restore skipped files that already existed at the destination.</summary>
    public class RestoreErrorExistingFilesSkipped : RestoreError
    {
        public RestoreErrorExistingFilesSkipped()
        {
        }

        public RestoreErrorExistingFilesSkipped(int skippedCount)
            : base(ErrorMessageFactory.ExistingFilesSkipped(skippedCount))
        {
            SkippedCount = skippedCount;
        }

        public int SkippedCount { get; set; }
    }
}
