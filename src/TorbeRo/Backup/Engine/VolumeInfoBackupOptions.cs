namespace TorbeRo.Backup.Engine
{
    public class VolumeInfoBackupOptions
    {
    }
}
