using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The deduplication repositories of an account's archives.</summary>
    public class ArchiveRepository
    {
        /// <summary>The head of the named repository in the given table of contents, or null.</summary>
        public ArchiveRepositoryHead FindHead(string tocName, string repositoryName)
        {
            throw new NotImplementedException();
        }
    }
}
