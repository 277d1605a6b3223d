namespace TorbeRo.Discover.Utils
{
}
