namespace TorbeRo.Backup.Engine
{
    public class InstanceHistory
    {
    }
}
