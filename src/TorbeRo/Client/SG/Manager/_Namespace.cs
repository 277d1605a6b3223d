namespace TorbeRo.Client.SG.Manager
{
}
