namespace TorbeRo.Backup.Engine
{
    public class rt
    {
    }
}
