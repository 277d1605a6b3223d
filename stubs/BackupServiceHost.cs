// Stand-in for the VSS snapshot service host: keeps the handlers and state of a snapshot session; a snapshot of a folder (a Hyper-V machine's too) is a copy of it in the temp folder; the Exchange snapshot copies the databases' files into EngineSettings.ExchangeFolder/.shadow and the Exchange writer notes each completed component in ExchangeFolder/writer.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;

/// <summary>
/// The snapshot host shared by the engines: one instance per process (GetInstance and Instance
/// return it), plus listings made with new BackupServiceHost().
/// </summary>
public class BackupServiceHost
{
    private static readonly BackupServiceHost Shared = new BackupServiceHost();
    private static VssBackupSession currentSession;

    private readonly List<string> snapshots = new List<string>();
    // Hyper-V snapshot: each component (a machine's folder) and its copy.
    private readonly Dictionary<string, string> snapshotCopies = new Dictionary<string, string>();
    private readonly HashSet<string> dismissedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private Guid providerId;

    // Exchange snapshot: each snapshotted file or folder and where its copy is.
    private readonly Dictionary<string, string> shadows = new Dictionary<string, string>();
    private string shadowRoot;

    public event EventHandler<Progress2EventArgs> InnerHashRestart;

    public event EventHandler<Progress2EventArgs> InnerHashProceed;

    public event EventHandler<TransferStatusArgs> ProgressChanged;

    public event EventHandler<TransferStatusArgs> TransferStatusChanged;

    private event EventHandler<VssEngineEventArgs> DatabaseAttached;

    private event EventHandler<VssEngineEventArgs> DatabaseScanned;

    private event EventHandler<VmSnapshotProgressEventArgs> SessionStatusChanged;

    private event EventHandler<VmSnapshotProgressEventArgs> SessionFinished;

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
    public void SetProviderId(Guid vssProviderId)
    {
        providerId = vssProviderId;
    }

    public void AddSessionStatusHandler(EventHandler<VmSnapshotProgressEventArgs> handler)
    {
        SessionStatusChanged += handler;
    }

    public void AddSessionFinishedHandler(EventHandler<VmSnapshotProgressEventArgs> handler)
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
        ReleaseSnapshots();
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

    /// <summary>
    /// Takes a snapshot of the folder: a copy made now in the temp folder (removed by Reset and
    /// DisposeVss), and returns the path to read it from.
    /// </summary>
    public string MakeSnapshot(string path, RunCancelToken cancel)
    {
        string copy = Path.Combine(Path.GetTempPath(), "snapshot-" + Guid.NewGuid().ToString("N"));
        snapshots.Add(copy);
        CopyFolder(path, copy);
        return copy;
    }

    private static void CopyFolder(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (string file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }
        foreach (string folder in Directory.GetDirectories(source))
        {
            CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }

    /// <summary>Takes the folders given into the snapshot set; the rules leave nothing out here.</summary>
    public void ProcessDismissing(HashSet<string> dismissing, List<DismissRule> rules, Enum elementType, RunCancelToken cancel)
    {
        foreach (string folder in dismissing)
        {
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(folder);
            }
            dismissedPaths.Add(folder);
        }
    }

    /// <summary>Where a file or folder of the Exchange snapshot is read; a path outside it is read live.</summary>
    public string GetSnapshotPath(string path, RunCancelToken cancel)
    {
        string key = path.TrimEnd(Path.DirectorySeparatorChar);
        string shadow;
        if (shadows.TryGetValue(key, out shadow))
        {
            return shadow;
        }
        if (shadows.TryGetValue(Path.GetDirectoryName(key), out shadow))
        {
            return Path.Combine(shadow, Path.GetFileName(key));
        }
        // A file of a snapshotted component is read from the component's copy.
        KeyValuePair<string, string> copy = snapshotCopies.FirstOrDefault(c => path.StartsWith(c.Key + Path.DirectorySeparatorChar, StringComparison.Ordinal));
        return copy.Key == null ? path : copy.Value + path.Substring(copy.Key.Length);
    }

    /// <summary>Takes the snapshot of the components (folders) for the requests: a copy of each.</summary>
    public void TakeSnapshot(IEnumerable<string> components, List<VssComponentRequest> requests, VssSnapshotContext rollbackType, RunCancelToken cancel)
    {
        foreach (string component in components.Where(c => GetSnapshotPath(c, cancel) == c).OrderBy(c => c.Length))
        {
            snapshotCopies[component] = MakeSnapshot(component, cancel);
        }
    }

    /// <summary>Tells the writer of the request whether its backup succeeded; the host folder keeps no writer state, so it is logged.</summary>
    public void CompleteRequest(VssComponentRequest request, bool success)
    {
        Logger.Info("Backup of {0} completed: {1}", request.ComponentName, success);
    }

    /// <summary>
    /// Takes the Exchange snapshot: each file (the data files) and each folder's files (the log
    /// folders) are copied into EngineSettings.ExchangeFolder/.shadow/&lt;guid&gt;; a path that does not exist gets no copy.
    /// </summary>
    public void RegisterVssFilters(HashSet<string> folders, List<ExchangeComponentInfo> components,
        VssSnapshotTarget target, RunCancelToken cancel)
    {
        foreach (string folder in folders)
        {
            string source = folder.TrimEnd(Path.DirectorySeparatorChar);
            if (!File.Exists(source) && !Directory.Exists(source))
            {
                continue;
            }
            shadowRoot = Path.Combine(EngineSettings.Instance.ExchangeFolder, ".shadow");
            string shadow = Path.Combine(shadowRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(shadow);
            if (File.Exists(source))
            {
                File.Copy(source, shadow = Path.Combine(shadow, Path.GetFileName(source)));
            }
            foreach (string file in Directory.Exists(source) ? Directory.GetFiles(source) : new string[0])
            {
                File.Copy(file, Path.Combine(shadow, Path.GetFileName(file)));
            }
            shadows[source] = shadow;
        }
    }

    /// <summary>The Exchange writer records the outcome of each component's backup in ExchangeFolder/writer.log.</summary>
    public void CompleteBackup(ExchangeComponentInfo component, bool success)
    {
        File.AppendAllText(Path.Combine(EngineSettings.Instance.ExchangeFolder, "writer.log"),
            string.Format("{0:u} {1} {2} {3}{4}", DateTime.UtcNow, component.StorageGroupName, (component as DatabaseComponentInfo)?.DatabaseName, success ? "completed" : "failed", Environment.NewLine));
    }

    /// <summary>Ends the session started with A(session).</summary>
    public void DisposeVss()
    {
        if (shadowRoot != null && Directory.Exists(shadowRoot))
        {
            Directory.Delete(shadowRoot, true);
        }
        shadowRoot = null;
        shadows.Clear();
        currentSession = null;
        snapshotCopies.Clear();
        ReleaseSnapshots();
    }

    private void ReleaseSnapshots()
    {
        dismissedPaths.Clear();
        snapshots.ForEach(folder => Directory.Delete(folder, true));
        snapshots.Clear();
    }
}
