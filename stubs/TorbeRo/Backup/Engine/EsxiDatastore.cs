// Stand-in for an ESXi datastore: a subfolder of the host folder.
namespace TorbeRo.Backup.Engine
{
    public class EsxiDatastore
    {
        public EsxiDatastore(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public string GetName()
        {
            return Name;
        }
    }
}
