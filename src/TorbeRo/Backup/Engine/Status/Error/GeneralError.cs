namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>An error with no more specific kind.</summary>
    public class GeneralError : BaseError
    {
        public GeneralError()
        {
        }

        public GeneralError(string message)
            : base(message)
        {
        }
    }
}
