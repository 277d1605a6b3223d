using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Downloads one stored block-level file version into a stream, reading each block from the
    /// version that holds it.
    /// </summary>
    public class BlockLevelDownload : BackupMetafileDownload
    {
        public BlockLevelDownload(HistoryDatabase counter, object session, string path, Stream target, string password, BackupVersion version)
            : base(path, target, password, version)
        {
            History = counter;
        }

        protected HistoryDatabase History { get; private set; }

        /// <summary>Writes the version's content, rebuilt from the stored block chain up to it, to the target.</summary>
        public override void Execute()
        {
            var versions = Version.Parent.B().GetFile(Version.HistoryPath).Versions;
            BlockLevelVersionItem.Restore(Version.Context.GetConnection(), versions, versions.First(v => v.DBId == Version.Id), Target);
        }
    }
}
