using TorbeRo.Backup.Engine.Status.Error;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Final-status error: the Hyper-V feature needed to boot-check a restored image is not
    /// enabled. The message is the exception's text.
    /// </summary>
    public class HyperVFeatureNotEnabled : BaseError
    {
        public HyperVFeatureNotEnabled(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
