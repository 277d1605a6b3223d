namespace TorbeRo.Backup.Engine
{
    public class rl
    {
    }
}
