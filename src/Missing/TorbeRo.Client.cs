namespace TorbeRo.Client
{
}
