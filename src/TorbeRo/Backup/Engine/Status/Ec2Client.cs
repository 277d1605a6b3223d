namespace TorbeRo.Backup.Engine.Status
{
    public class Ec2Client
    {
    }
}
