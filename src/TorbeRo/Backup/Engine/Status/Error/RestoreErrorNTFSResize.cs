namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>
    /// Restore error for a volume that could not be resized to fit its destination.
    /// </summary>
    public class RestoreErrorNTFSResize : BaseError
    {
        public RestoreErrorNTFSResize(long newSectorCount, long mftZoneStart)
        {
            NewSectorCount = newSectorCount;
            MftZoneStart = mftZoneStart;
        }

        public long NewSectorCount { get; private set; }

        public long MftZoneStart { get; private set; }
    }
}
