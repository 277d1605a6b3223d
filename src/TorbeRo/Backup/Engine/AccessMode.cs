namespace TorbeRo.Backup.Engine
{
    public class AccessMode
    {
    }
}
