namespace TorbeRo.Backup.Engine
{
    public static class Uz
    {
    }
}
