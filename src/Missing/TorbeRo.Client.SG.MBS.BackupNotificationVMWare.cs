namespace TorbeRo.Client.SG.MBS.BackupNotificationVMWare
{
}
