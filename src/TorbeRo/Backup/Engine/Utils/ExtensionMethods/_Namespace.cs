namespace TorbeRo.Backup.Engine.Utils.ExtensionMethods
{
}
