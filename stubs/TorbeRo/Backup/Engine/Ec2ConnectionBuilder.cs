// Stand-in for the Amazon EC2 endpoint builder: builds the connection (region) the EC2 stand-in client works in.
namespace TorbeRo.Backup.Engine
{
    public class Ec2ConnectionBuilder
    {
        private string regionName;

        public Ec2ConnectionBuilder SetRegionName(string regionName)
        {
            this.regionName = regionName;
            return this;
        }

        public Ec2Connection Build()
        {
            return new Ec2Connection(regionName);
        }
    }
}
