namespace TorbeRo.Backup.Engine
{
    public class VimVmFile
    {
    }
}
