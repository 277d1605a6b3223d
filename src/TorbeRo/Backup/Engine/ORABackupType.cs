namespace TorbeRo.Backup.Engine
{
    public class ORABackupType
    {
    }
}
