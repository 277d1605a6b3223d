namespace TorbeRo.Backup.Engine
{
    public class EsxiDatastore
    {
    }
}
