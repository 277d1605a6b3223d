namespace TorbeRo.Backup.Engine
{
    public class EC2InstanceHandler
    {
    }
}
