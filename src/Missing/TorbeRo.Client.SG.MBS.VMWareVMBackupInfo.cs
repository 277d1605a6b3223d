namespace TorbeRo.Client.SG.MBS.VMWareVMBackupInfo
{
}
