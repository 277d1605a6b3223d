namespace TorbeRo.Backup.Engine
{
    public class Ua
    {
    }
}
