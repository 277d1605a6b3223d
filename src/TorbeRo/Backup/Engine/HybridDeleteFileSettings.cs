namespace TorbeRo.Backup.Engine
{
    public class HybridDeleteFileSettings
    {
    }
}
