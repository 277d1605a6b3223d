namespace TorbeRo.Backup.Engine
{
    public class PhysycalDiscInfo
    {
    }
}
