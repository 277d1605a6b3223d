namespace TorbeRo.Backup.Engine
{
    public class PathMapping
    {
    }
}
