namespace TorbeRo.Backup.Engine
{
    public class NotAllChunksUploadedException
    {
    }
}
