namespace TorbeRo.Backup.Engine
{
    /// <summary>Counts of one kind of request in <see cref="RequestLog"/>: Count requests, FailedCount failures.</summary>
    public class RequestCount
    {
        public long Count;

        public long FailedCount;
    }
}
