namespace TorbeRo.Backup.Engine
{
    public static class MutexHelper
    {
    }
}
