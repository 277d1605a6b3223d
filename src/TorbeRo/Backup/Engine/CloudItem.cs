namespace TorbeRo.Backup.Engine
{
    public class CloudItem
    {
    }
}
