namespace TorbeRo.Backup.Engine
{
    public class HybridCopyUploader
    {
    }
}
