namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The run's result error when ransomware-like changes were found among the files.</summary>
    public class RansomwareError : BaseError
    {
        public RansomwareError(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
