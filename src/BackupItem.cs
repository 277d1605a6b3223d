public class BackupItem
{
}
