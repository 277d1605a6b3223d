namespace TorbeRo.Backup.DiskImage.blocklevel
{
}
