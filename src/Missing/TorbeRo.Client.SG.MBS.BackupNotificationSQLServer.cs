namespace TorbeRo.Client.SG.MBS.BackupNotificationSQLServer
{
}
