namespace TorbeRo.Backup.Engine
{
    public class VolumeCopyItem
    {
    }
}
