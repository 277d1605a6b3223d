namespace TorbeRo.Backup.Engine
{
    public class ChecksumStateEntry
    {
    }
}
