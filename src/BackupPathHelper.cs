public static class BackupPathHelper
{
}
