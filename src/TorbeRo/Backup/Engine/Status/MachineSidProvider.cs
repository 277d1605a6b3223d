namespace TorbeRo.Backup.Engine.Status
{
    public class MachineSidProvider
    {
    }
}
