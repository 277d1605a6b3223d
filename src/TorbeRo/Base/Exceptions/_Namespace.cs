namespace TorbeRo.Base.Exceptions
{
}
