namespace TorbeRo.Client.Exceptions
{
}
