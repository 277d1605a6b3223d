namespace TorbeRo.Backup.MSSQL
{
}
