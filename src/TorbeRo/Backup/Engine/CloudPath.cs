namespace TorbeRo.Backup.Engine
{
    public class CloudPath
    {
    }
}
