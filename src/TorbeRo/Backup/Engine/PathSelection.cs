namespace TorbeRo.Backup.Engine
{
    public class PathSelection
    {
    }
}
