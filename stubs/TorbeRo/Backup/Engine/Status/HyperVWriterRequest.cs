// Stand-in for the Hyper-V writer request of one machine in a shadow-copy snapshot set.
namespace TorbeRo.Backup.Engine.Status
{
    public class HyperVWriterRequest : VssComponentRequest
    {
        public HyperVWriterRequest(string vmName) : base(vmName)
        {
        }
    }
}
