namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The licence check refused the run; Expired tells a trial that ran out.</summary>
    public class LicenseError : BaseError
    {
        public LicenseError()
        {
        }

        public LicenseError(string message)
            : base(message)
        {
        }

        public bool Expired { get; set; }
    }
}
