namespace TorbeRo.Backup.MSSQL.Exceptions
{
}
