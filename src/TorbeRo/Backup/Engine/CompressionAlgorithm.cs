namespace TorbeRo.Backup.Engine
{
    public class CompressionAlgorithm
    {
    }
}
