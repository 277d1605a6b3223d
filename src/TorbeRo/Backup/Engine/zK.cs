namespace TorbeRo.Backup.Engine
{
    public class zK
    {
    }
}
