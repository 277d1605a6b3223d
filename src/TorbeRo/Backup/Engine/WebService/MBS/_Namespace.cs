namespace TorbeRo.Backup.Engine.WebService.MBS
{
}
