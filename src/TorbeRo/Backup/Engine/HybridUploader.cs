namespace TorbeRo.Backup.Engine
{
    public class HybridUploader
    {
    }
}
