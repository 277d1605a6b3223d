namespace TorbeRo.Backup.Engine
{
    public class ZipStorer
    {
    }
}
