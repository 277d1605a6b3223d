namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The destination bucket or container does not exist.</summary>
    public class NoBucketError : BaseError
    {
        public NoBucketError()
        {
        }

        public NoBucketError(string message)
            : base(message)
        {
        }
    }
}
