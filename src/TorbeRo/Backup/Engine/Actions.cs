namespace TorbeRo.Backup.Engine
{
    public class Actions
    {
    }
}
