namespace TorbeRo.Backup.Engine.DiskImage
{
}
