namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The stored versions a BlockLevelStream reads its blocks from.
    /// </summary>
    public interface IBlockLevelSource
    {
    }
}
