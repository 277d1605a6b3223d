namespace TorbeRo.Backup.DiskImage.data
{
    public class DiskInfoCommunication
    {
    }
}
