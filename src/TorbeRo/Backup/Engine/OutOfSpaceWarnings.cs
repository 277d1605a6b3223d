namespace TorbeRo.Backup.Engine
{
    public class OutOfSpaceWarnings
    {
    }
}
