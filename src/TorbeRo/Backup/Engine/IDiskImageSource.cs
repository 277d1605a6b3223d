namespace TorbeRo.Backup.Engine
{
    public interface IDiskImageSource
    {
    }
}
