namespace TorbeRo.Backup.Engine
{
    public class HyperVFeatureNotEnabled
    {
    }
}
