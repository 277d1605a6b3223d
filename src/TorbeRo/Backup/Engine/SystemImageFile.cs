namespace TorbeRo.Backup.Engine
{
    public class SystemImageFile
    {
    }
}
