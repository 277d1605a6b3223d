namespace TorbeRo.Backup.DiskImage
{
}
