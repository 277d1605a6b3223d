namespace TorbeRo.Backup.Engine
{
    public class StartOptions
    {
    }
}
