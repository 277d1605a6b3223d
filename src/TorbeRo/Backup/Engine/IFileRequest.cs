namespace TorbeRo.Backup.Engine
{
    public interface IFileRequest
    {
    }
}
