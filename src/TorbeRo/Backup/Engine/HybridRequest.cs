namespace TorbeRo.Backup.Engine
{
    public class HybridRequest
    {
    }
}
