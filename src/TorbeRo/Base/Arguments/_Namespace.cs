namespace TorbeRo.Base.Arguments
{
}
