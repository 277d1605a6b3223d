namespace TorbeRo.Backup.Engine
{
    /// <summary>A plain file stored next to the versions (a report, a settings file).</summary>
    public class CloudItem : CloudPathRequest
    {
        public CloudItem(string name, string location, bool isSimple, bool isFolder, string prefix, string suffix, UploadOptions packMode, object parameters)
            : base(name, location, isSimple, isFolder, prefix, suffix, packMode, parameters)
        {
        }
    }
}
