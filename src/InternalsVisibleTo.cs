using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BackupEngine.Tests")]
