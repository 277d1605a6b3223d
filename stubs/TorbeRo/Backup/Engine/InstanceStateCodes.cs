// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.Backup.Engine
{
    public enum InstanceStateCodes
    {
        Pending = 0,
        Running = 16,
        Terminated = 48
    }
}
