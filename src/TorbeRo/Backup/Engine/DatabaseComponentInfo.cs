namespace TorbeRo.Backup.Engine
{
    public class DatabaseComponentInfo
    {
    }
}
