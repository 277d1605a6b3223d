namespace TorbeRo.Client.SG.MBS.SQLBackupType
{
}
