namespace TorbeRo.Backup.Engine
{
    public class PgBackupMarker
    {
    }
}
