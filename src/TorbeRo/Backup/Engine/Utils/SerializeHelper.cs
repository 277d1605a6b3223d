namespace TorbeRo.Backup.Engine.Utils
{
    public static class SerializeHelper
    {
    }
}
