namespace TorbeRo.Backup.Engine
{
    public class ResolvedEntry
    {
    }
}
