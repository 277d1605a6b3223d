public class BackupServiceHost
{
}
