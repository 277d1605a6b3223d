namespace TorbeRo.S3Client.ImportExport.Data
{
}
