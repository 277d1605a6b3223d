namespace TorbeRo.Backup.Engine
{
    public class Volume
    {
    }
}
