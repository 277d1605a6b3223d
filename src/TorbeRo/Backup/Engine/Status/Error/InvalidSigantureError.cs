namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The backup data's signature does not match the plan.</summary>
    public class InvalidSigantureError : BaseError
    {
        public InvalidSigantureError()
        {
        }

        public InvalidSigantureError(string message)
            : base(message)
        {
        }
    }
}
