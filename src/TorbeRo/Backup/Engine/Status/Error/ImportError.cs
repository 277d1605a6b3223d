namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>An import (device shipping) run did not finish; IsFatal makes it an error rather than a warning.</summary>
    public class ImportError : BaseError
    {
        public ImportError()
        {
        }

        public ImportError(string message)
            : base(message)
        {
        }

        public ImportError(string message, bool isFatal)
            : base(message)
        {
            IsFatal = isFatal;
        }

        public bool IsFatal { get; set; }
    }
}
