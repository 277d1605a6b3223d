namespace TorbeRo.Backup.Engine
{
    public class VmFolder
    {
    }
}
