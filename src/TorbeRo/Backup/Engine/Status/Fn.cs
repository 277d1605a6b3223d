namespace TorbeRo.Backup.Engine.Status
{
    public class Fn<T, T2>
    {
    }
}
