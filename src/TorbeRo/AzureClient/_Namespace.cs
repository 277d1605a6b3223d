namespace TorbeRo.AzureClient
{
}
