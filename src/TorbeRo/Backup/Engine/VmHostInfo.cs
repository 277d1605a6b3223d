namespace TorbeRo.Backup.Engine
{
    public class VmHostInfo
    {
    }
}
