namespace TorbeRo.AzureClient.Options
{
}
