namespace TorbeRo.Backup.Engine.DiskImage.EC2
{
}
