namespace TorbeRo.Backup.Engine
{
    public class DataDeletingInfo
    {
    }
}
