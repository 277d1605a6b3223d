namespace TorbeRo.Backup.Engine
{
    public class MetafileWriterStream
    {
    }
}
