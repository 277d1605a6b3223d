namespace TorbeRo.Backup.Engine
{
    public class Ec2Connection
    {
    }
}
