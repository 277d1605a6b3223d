namespace TorbeRo.Client.Chunks
{
}
