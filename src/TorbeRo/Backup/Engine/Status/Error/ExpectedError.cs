namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>A known condition that ends the run with a warning or error (not a fault of the engine).</summary>
    public class ExpectedError : BaseError
    {
        public ExpectedError()
        {
        }

        public ExpectedError(string message)
            : base(message)
        {
        }
    }
}
