namespace TorbeRo.Backup.Engine
{
    public class TocBunch
    {
    }
}
