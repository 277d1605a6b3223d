namespace TorbeRo.Client.Command
{
}
