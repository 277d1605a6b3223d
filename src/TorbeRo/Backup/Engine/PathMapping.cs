namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A local path and the path it is stored under.
    /// </summary>
    public class PathMapping
    {
        public PathMapping(string sourcePath, string destinationPath)
        {
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
        }

        public string SourcePath { get; private set; }

        public string DestinationPath { get; private set; }
    }
}
