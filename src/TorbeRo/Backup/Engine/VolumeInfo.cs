namespace TorbeRo.Backup.Engine
{
    public class VolumeInfo
    {
    }
}
