namespace TorbeRo.Backup.Engine
{
    public interface IBlockLevelSource
    {
    }
}
