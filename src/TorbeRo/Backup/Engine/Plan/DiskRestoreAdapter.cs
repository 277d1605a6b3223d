namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Presents a disk being restored (its stored volumes) as disk content for the disk writers.
    /// </summary>
    public class DiskRestoreAdapter : IDiskContent
    {
        public DiskRestoreAdapter(RestoreDisk restoreDisk)
        {
            RestoreDisk = restoreDisk;
        }

        public RestoreDisk RestoreDisk { get; private set; }
    }
}
