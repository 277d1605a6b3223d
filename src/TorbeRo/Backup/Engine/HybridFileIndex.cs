namespace TorbeRo.Backup.Engine
{
    public class HybridFileIndex
    {
    }
}
