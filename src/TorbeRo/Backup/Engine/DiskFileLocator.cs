/*
 * Carries what is needed to find a machine version's stored disk files: the storage connection,
 * the decryption password provider, the file list, the cancellation state and whether lost
 * revisions are skipped. All values are set only in the constructor.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the stored disk files of one machine version, for opening its disks.
    /// </summary>
    public class DiskFileLocator
    {
        public DiskFileLocator(BaseConnection connection, EncryptionKeyProvider keyProvider, List<VMFile> files, CancellationState cancel, bool skipLostRevisions)
        {
            Connection = connection;
            KeyProvider = keyProvider;
            // Keeps the caller's list itself, not a copy.
            Files = files;
            Cancel = cancel;
            SkipLostRevisions = skipLostRevisions;
        }

        public BaseConnection Connection { get; private set; }

        public EncryptionKeyProvider KeyProvider { get; private set; }

        public List<VMFile> Files { get; private set; }

        public CancellationState Cancel { get; private set; }

        public bool SkipLostRevisions { get; private set; }
    }
}
