namespace TorbeRo.Backup.Engine
{
    public class RunMetadataView
    {
    }
}
