namespace TorbeRo.Backup.Engine
{
    public class SqlNotEnoughSpaceInTempException
    {
    }
}
