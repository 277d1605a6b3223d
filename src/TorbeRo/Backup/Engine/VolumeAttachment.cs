namespace TorbeRo.Backup.Engine
{
    public class VolumeAttachment
    {
    }
}
