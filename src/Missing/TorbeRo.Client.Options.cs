namespace TorbeRo.Client.Options
{
}
