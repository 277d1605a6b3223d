namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The run went over the connection's cost or data-size threshold.</summary>
    public class DataSizeLimitError : BaseError
    {
        public DataSizeLimitError()
        {
        }

        public DataSizeLimitError(string message)
            : base(message)
        {
        }
    }
}
