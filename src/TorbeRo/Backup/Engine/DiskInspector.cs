namespace TorbeRo.Backup.Engine
{
    public class DiskInspector
    {
        public class DiskInspectionResult
        {
        }
    }
}
