namespace TorbeRo.Backup.Engine
{
    public class VmwareRestoreTask
    {
    }
}
