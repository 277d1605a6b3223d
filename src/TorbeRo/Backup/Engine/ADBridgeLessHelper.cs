namespace TorbeRo.Backup.Engine
{
    public class ADBridgeLessHelper
    {
    }
}
