namespace TorbeRo.Backup.Engine
{
    public class GFSJob
    {
    }
}
