namespace TorbeRo.Client.SG.MBS.SystemImageBackupType
{
}
