namespace TorbeRo.Backup.Engine
{
    public class VMFile
    {
    }
}
