namespace TorbeRo.Backup.Engine
{
    public class LinkInfo
    {
    }
}
