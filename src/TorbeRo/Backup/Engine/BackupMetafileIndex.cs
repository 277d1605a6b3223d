using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Lookup of a stored file (with its versions) by history path in the account the run works
    /// on. Which account that is belongs to the storage design.
    /// </summary>
    public static class BackupMetafileIndex
    {
        public static BackupFileEntry Find(string historyPath)
        {
            throw new NotImplementedException();
        }
    }
}
