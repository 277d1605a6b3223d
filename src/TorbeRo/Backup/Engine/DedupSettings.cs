namespace TorbeRo.Backup.Engine
{
    public class DedupSettings
    {
    }
}
