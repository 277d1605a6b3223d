namespace TorbeRo.Backup.Engine
{
    public class AdtbBackupStreamFormat
    {
    }
}
