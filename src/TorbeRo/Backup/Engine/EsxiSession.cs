namespace TorbeRo.Backup.Engine
{
    public class EsxiSession
    {
    }
}
