namespace TorbeRo.Backup.Engine
{
    /// <summary>Counts of one kind of request in <see cref="za"/>: CoK requests, Cok failures.</summary>
    public class RequestCount
    {
        public long CoK;

        public long Cok;
    }
}
