namespace TorbeRo.Backup.Engine
{
    public class GfsArchiveStore
    {
    }
}
