namespace TorbeRo.Backup.Engine
{
    public interface IVmFile
    {
    }
}
