namespace TorbeRo.Backup.Engine
{
    public class VmDataStream
    {
    }
}
