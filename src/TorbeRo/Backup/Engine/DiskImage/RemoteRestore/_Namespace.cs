namespace TorbeRo.Backup.Engine.DiskImage.RemoteRestore
{
}
