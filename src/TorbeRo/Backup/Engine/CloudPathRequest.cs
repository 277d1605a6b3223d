/*
 * Describes an item that is not a version, for a connection to resolve into a storage path. Every
 * value is fixed by the constructor; FileSystemConnection, for one, splits Location into its
 * folder and file name.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// What a connection needs to build the storage path of an item that is not a version.
    /// </summary>
    public class CloudPathRequest
    {
        public CloudPathRequest(string name, string location, bool isSimple, bool isFolder, string prefix, string suffix, UploadOptions packMode, object parameters)
        {
            Name = name;
            Location = location;
            IsSimple = isSimple;
            IsFolder = isFolder;
            Prefix = prefix;
            Suffix = suffix;
            PackMode = packMode;
            Parameters = parameters;
        }

        public string Name { get; private set; }

        public string Location { get; private set; }

        public bool IsSimple { get; private set; }

        public bool IsFolder { get; private set; }

        public string Prefix { get; private set; }

        public string Suffix { get; private set; }

        public UploadOptions PackMode { get; private set; }

        /// <summary>
        /// Parameters is untyped and kept as the reference passed in.
        /// </summary>
        public object Parameters { get; private set; }
    }
}
