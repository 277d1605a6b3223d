namespace TorbeRo.Base.Helpers
{
}
