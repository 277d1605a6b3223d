namespace TorbeRo.Backup.Engine
{
    public class PartitionProbe
    {
    }
}
