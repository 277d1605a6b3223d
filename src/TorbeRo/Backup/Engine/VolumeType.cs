namespace TorbeRo.Backup.Engine
{
    public class VolumeType
    {
    }
}
