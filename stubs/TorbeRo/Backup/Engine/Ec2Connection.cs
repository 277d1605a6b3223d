// Stand-in for an Amazon EC2 endpoint connection: names the region whose resources the EC2 stand-in client uses.
namespace TorbeRo.Backup.Engine
{
    public class Ec2Connection
    {
        public Ec2Connection(string regionName)
        {
            RegionName = regionName;
        }

        public string RegionName { get; private set; }
    }
}
