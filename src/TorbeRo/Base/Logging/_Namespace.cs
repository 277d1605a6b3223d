namespace TorbeRo.Base.Logging
{
}
