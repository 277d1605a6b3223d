namespace TorbeRo.Backup.Engine
{
    public class RestoreDatabase
    {
    }
}
