/*
 * The compression choices, where None is the default value 0.
 */
namespace TorbeRo.Backup.Engine
{
    public enum CompressionAlgorithm
    {
        None,
        Lz4
    }
}
