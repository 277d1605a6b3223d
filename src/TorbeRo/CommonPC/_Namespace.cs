namespace TorbeRo.CommonPC
{
}
