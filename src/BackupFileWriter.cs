public class BackupFileWriter
{
}
