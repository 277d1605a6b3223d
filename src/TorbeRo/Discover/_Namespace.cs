namespace TorbeRo.Discover
{
}
