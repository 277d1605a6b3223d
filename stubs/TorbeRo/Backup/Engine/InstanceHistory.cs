// Stand-in for the Amazon EC2 API / cloud-VM restore host: skeleton only in this phase (members still to be written).
namespace TorbeRo.Backup.Engine
{
    public class InstanceHistory
    {
    }
}
