namespace TorbeRo.Backup.Engine
{
    public class VmInfo
    {
    }
}
