namespace TorbeRo.Backup.Engine
{
    public class SnowballCopyCommand
    {
    }
}
