namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Options of one file upload: whether the caller waits for it and whether only changed
    /// blocks are sent.
    /// </summary>
    public class FileUploadOptions
    {
        public FileUploadOptions(bool wait, bool useBlockLevel)
        {
            Wait = wait;
            UseBlockLevel = useBlockLevel;
        }

        public bool Wait { get; private set; }

        public bool UseBlockLevel { get; private set; }
    }
}
