namespace TorbeRo.Backup.Engine
{
    public class VolumeInfoCommunication
    {
    }
}
