// Stand-in for the VSS snapshot service host: keeps the handlers and state of a snapshot session; a snapshot of components (folders) is a copy of them in a temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;

/// <summary>
/// The snapshot host shared by the engines: one instance per process (GetInstance, Instance and
/// A() return it), plus listings made with new BackupServiceHost().
/// </summary>
public class BackupServiceHost
{
    private static readonly BackupServiceHost Shared = new BackupServiceHost();
    private static VssBackupSession currentSession;

    private readonly HashSet<string> dismissedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private Guid providerId;
    private string snapshotFolder;
    private readonly Dictionary<string, string> snapshotCopies = new Dictionary<string, string>();

    public event EventHandler<Progress2EventArgs> InnerHashRestart;

    public event EventHandler<Progress2EventArgs> InnerHashProceed;

    public event EventHandler<TransferStatusArgs> ProgressChanged;

    public event EventHandler<TransferStatusArgs> TransferStatusChanged;

    private event EventHandler<VssEngineEventArgs> DatabaseAttached;

    private event EventHandler<VssEngineEventArgs> DatabaseScanned;

    private event EventHandler<Vs> SessionStatusChanged;

    private event EventHandler<Vs> SessionFinished;

    /// <summary>The failure of the last snapshot operation, if any.</summary>
    public Exception LastError { get; private set; }

    public static BackupServiceHost GetInstance()
    {
        return Shared;
    }

    public static BackupServiceHost Instance()
    {
        return Shared;
    }

    public static BackupServiceHost A()
    {
        return Shared;
    }

    /// <summary>Makes the session the one the snapshot requests go to.</summary>
    public static void A(VssBackupSession session)
    {
        currentSession = session;
    }

    /// <summary>Releases the snapshots a listing made.</summary>
    public static void Dispose(BackupServiceHost host)
    {
        if (host != null)
        {
            host.DisposeVss();
        }
    }

    public static string ForceDirAppendSlash(string path)
    {
        if (string.IsNullOrEmpty(path) || path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            return path;
        }
        return path + Path.DirectorySeparatorChar;
    }

    /// <summary>The form a path to leave out of a listing is compared in.</summary>
    public static string InternalDismissPath(string path)
    {
        return ForceDirAppendSlash(Path.GetFullPath(path));
    }

    /// <summary>Snapshot provider to use.</summary>
    public void A(Guid vssProviderId)
    {
        providerId = vssProviderId;
    }

    public void A(EventHandler<Vs> handler)
    {
        SessionStatusChanged += handler;
    }

    public void B(EventHandler<Vs> handler)
    {
        SessionFinished += handler;
    }

    public void AddDatabaseAttachedHandler(EventHandler<VssEngineEventArgs> handler)
    {
        DatabaseAttached += handler;
    }

    public void AddDatabaseScannedHandler(EventHandler<VssEngineEventArgs> handler)
    {
        DatabaseScanned += handler;
    }

    /// <summary>Drops every handler the engines attached.</summary>
    public void DisposeObservers()
    {
        InnerHashRestart = null;
        InnerHashProceed = null;
        ProgressChanged = null;
        TransferStatusChanged = null;
        DatabaseAttached = null;
        DatabaseScanned = null;
        SessionStatusChanged = null;
        SessionFinished = null;
    }

    public void Reset()
    {
        dismissedPaths.Clear();
        LastError = null;
    }

    /// <summary>The snapshot error as the run's result error, or null.</summary>
    public BaseError c()
    {
        return LastError == null ? null : new GeneralError(LastError.Message);
    }

    /// <summary>True when the snapshot failure left the run with no snapshot at all.</summary>
    public bool C()
    {
        return LastError != null && currentSession == null;
    }

    public Exception a()
    {
        return LastError;
    }

    /// <summary>Takes a snapshot of the folder and returns the path to read it from.</summary>
    public string MakeSnapshot(string path, abh cancel)
    {
        throw new NotImplementedException();
    }

    /// <summary>Lists the folders given, leaving out the dismissed paths and rules.</summary>
    public void ProcessDismissing(HashSet<string> dismissing, List<DismissRule> rules, Enum elementType, abh cancel)
    {
        throw new NotImplementedException();
    }

    /// <summary>Path of the file inside the current snapshot.</summary>
    public string A(string file, abh cancel)
    {
        return GetSnapshotPath(file, cancel);
    }

    /// <summary>The copy of a file of a snapshot component; other paths are read as they are.</summary>
    public string GetSnapshotPath(string path, abh cancel)
    {
        foreach (KeyValuePair<string, string> copy in snapshotCopies)
        {
            if (path.StartsWith(copy.Key + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return copy.Value + path.Substring(copy.Key.Length);
            }
        }
        return path;
    }

    /// <summary>Takes the snapshot of the components (folders) for the requests: a copy of their files.</summary>
    public void A(IEnumerable<string> components, List<rX> requests, VT rollbackType, abh cancel)
    {
        snapshotFolder = Path.Combine(Path.GetTempPath(), "vss-" + Guid.NewGuid().ToString("N"));
        int index = 0;
        foreach (string component in components.OrderBy(c => c.Length))
        {
            if (GetSnapshotPath(component, cancel) != component)
            {
                continue;
            }
            string copy = Path.Combine(snapshotFolder, (index++).ToString());
            foreach (string file in Directory.GetFiles(component, "*", SearchOption.AllDirectories))
            {
                string target = copy + file.Substring(component.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            snapshotCopies[component] = copy;
        }
    }

    /// <summary>Tells the writer of the request whether its backup succeeded; the host folder keeps no writer state, so it is logged.</summary>
    public void A(rX request, bool success)
    {
        Logger.A("Backup of {0} completed: {1}", request.ComponentName, success);
    }

    public void RegisterVssFilters(HashSet<string> folders, List<ExchangeComponentInfo> components,
        VssSnapshotTarget target, abh cancel)
    {
        throw new NotImplementedException();
    }

    public void CompleteBackup(ExchangeComponentInfo component, bool success)
    {
        throw new NotImplementedException();
    }

    /// <summary>Ends the session started with A(session).</summary>
    public void D()
    {
        DisposeVss();
    }

    public void DisposeVss()
    {
        if (snapshotFolder != null && Directory.Exists(snapshotFolder))
        {
            Directory.Delete(snapshotFolder, true);
        }
        snapshotCopies.Clear();
        currentSession = null;
        dismissedPaths.Clear();
    }
}
