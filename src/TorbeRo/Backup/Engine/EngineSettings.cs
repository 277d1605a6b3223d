using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The engine settings: product identity and settings-folder paths (static), and the values of
    /// the settings file (Instance). Instance is read from the settings folder on first use after
    /// the folder is set: engine.xml (this class, XmlSerializer; a missing file or element keeps
    /// the defaults below) and accounts.xml (the connections, one element per connection named by
    /// its class).
    /// </summary>
    public sealed class EngineSettings
    {
        public const string ProductName = "TorbeRo Backup";
        public const string ProductAlias = "TorbeRo";
        public const string ProductID = "5f0c9b8e-3d2a-4c61-9a57-2e8b1f6d4a90";

        private static EngineSettings instance;
        private static XmlSerializer accountsSerializer;
        private static string defaultSettingsFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName);

        private readonly List<NetworkCredentialsSettings> connectedShares = new List<NetworkCredentialsSettings>();
        private readonly List<NetworkCredentialsSettings> networkShares = new List<NetworkCredentialsSettings>();
        private BandwidthPlanSettings currentBandwidthLimit;
        private bool bandwidthWatcherEnabled;

        public EngineSettings()
        {
            Accounts = new List<BaseConnection>();
            NotificationSettings = new NotificationSettings();
            Proxer = new ProxySettings();
            OutOfSpaceWarningsOnBackup = new OutOfSpaceWarnings();
            Priority = ProcessPriorityClass.Normal;
            UploadQueueMaximumItemsIn = 1000;
            UploadQueueItemsOnContinue = 500;
            InstantBackupInterval = TimeSpan.FromMinutes(1);
            InstantBackupNotificationInterval = TimeSpan.FromHours(1);
            VMBufferSize = 1024 * 1024;
            LogMaxSizeRollBackups = 10;
            LogInMemoryEventListSize = 100;
            IsSignatureValid = true;
        }

        public static EngineSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Load();
                }
                return instance;
            }
        }

        /// <summary>The settings folder; the second argument of a run replaces it, and Instance is read again from it.</summary>
        public static string DefaultSettingsFolder
        {
            get { return defaultSettingsFolder; }
            set
            {
                defaultSettingsFolder = value;
                instance = null;
            }
        }

        public static string CommonSettingsFolder
        {
            get { return defaultSettingsFolder; }
        }

        /// <summary>The engine settings file.</summary>
        public static string FileName
        {
            get { return Path.Combine(defaultSettingsFolder, "engine.xml"); }
        }

        /// <summary>The connections file.</summary>
        public static string AccountsFileName
        {
            get { return Path.Combine(defaultSettingsFolder, "accounts.xml"); }
        }

        /// <summary>The settings file of the user interface.</summary>
        public static string UISettings
        {
            get { return Path.Combine(defaultSettingsFolder, "ui.xml"); }
        }

        /// <summary>The log written before a plan is loaded.</summary>
        public static string TaskSchedulerLogFileName
        {
            get { return Path.Combine(defaultSettingsFolder, "logs", "engine.log"); }
        }

        public static string RunTimeDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The owner id the web service knows this installation by; none outside managed mode.</summary>
        public static string SGOwnerID
        {
            get { return string.Empty; }
        }

        public static string MBSEndpointBase
        {
            get { return instance.MBSEndpoint ?? string.Empty; }
        }

        public static string GetEventlogSource()
        {
            return ProductName;
        }

        public static string GetEngineVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetProductVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        public static string GetCommonTOCDirectory()
        {
            return Path.Combine(defaultSettingsFolder, "toc");
        }

        public static string GetDedupDatabaseDirectory()
        {
            return Path.Combine(defaultSettingsFolder, "dedup");
        }

        public static string GetThumbnailsArchivePath(string archiveName)
        {
            Directory.CreateDirectory(Path.Combine(defaultSettingsFolder, "thumbnails"));
            return Path.Combine(defaultSettingsFolder, "thumbnails", archiveName);
        }

        /// <summary>Tells a waiting user interface that the engine has started; there is none here.</summary>
        public static void UIInitWaitNoMoreRequired()
        {
        }

        /// <summary>Writes engine.xml and accounts.xml; there is no user interface to notify.</summary>
        public static void Save(bool notify)
        {
            Directory.CreateDirectory(defaultSettingsFolder);
            using (var stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(EngineSettings)).Serialize(stream, Instance);
            }
            using (var stream = File.Create(AccountsFileName))
            {
                AccountsSerializer().Serialize(stream, new AccountList { Items = Instance.Accounts });
            }
        }

        private static EngineSettings Load()
        {
            EngineSettings settings = new EngineSettings();
            if (File.Exists(FileName))
            {
                using (var stream = File.OpenRead(FileName))
                {
                    settings = (EngineSettings)new XmlSerializer(typeof(EngineSettings)).Deserialize(stream);
                }
            }
            if (File.Exists(AccountsFileName))
            {
                using (var stream = File.OpenRead(AccountsFileName))
                {
                    settings.Accounts = ((AccountList)AccountsSerializer().Deserialize(stream)).Items ?? new List<BaseConnection>();
                }
            }
            return settings;
        }

        /// <summary>Reads and writes accounts.xml: an Accounts element holding one element per connection, named by its class.</summary>
        private static XmlSerializer AccountsSerializer()
        {
            if (accountsSerializer != null)
            {
                return accountsSerializer;
            }
            var items = new XmlAttributes();
            foreach (Type type in typeof(BaseConnection).Assembly.GetTypes()
                .Where(t => typeof(BaseConnection).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic && t.GetConstructor(Type.EmptyTypes) != null))
            {
                items.XmlElements.Add(new XmlElementAttribute(type.Name, type));
            }
            var overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(AccountList), "Items", items);
            accountsSerializer = new XmlSerializer(typeof(AccountList), overrides, new Type[0], new XmlRootAttribute("Accounts"), null);
            return accountsSerializer;
        }

        /// <summary>The content of accounts.xml.</summary>
        public class AccountList
        {
            public List<BaseConnection> Items { get; set; }
        }

        [XmlIgnore]
        public List<BaseConnection> Accounts { get; private set; }

        public NotificationSettings NotificationSettings { get; set; }

        public ProxySettings Proxer { get; set; }

        public OutOfSpaceWarnings OutOfSpaceWarningsOnBackup { get; set; }

        public string MBSEndpoint { get; set; }

        public string MBSUser { get; set; }

        public string MBSPassword { get; set; }

        public string MBSUserDisplayName { get; set; }

        public string MBSFolderPath { get; set; }

        public int MBSWindowsAuthentication { get; set; }

        public bool IsMBSConnectionDefined
        {
            get { return !string.IsNullOrEmpty(MBSEndpoint) && !string.IsNullOrEmpty(MBSUser); }
        }

        public string MasterPassword { get; set; }

        public bool IsSignatureValid { get; set; }

        public int UploadQueueMaximumItemsIn { get; set; }

        public int UploadQueueItemsOnContinue { get; set; }

        [XmlIgnore]
        public TimeSpan InstantBackupInterval { get; set; }

        [XmlElement("InstantBackupInterval")]
        public string InstantBackupIntervalValue { get { return XmlConvert.ToString(InstantBackupInterval); } set { InstantBackupInterval = XmlConvert.ToTimeSpan(value); } }

        [XmlIgnore]
        public TimeSpan InstantBackupNotificationInterval { get; set; }

        [XmlElement("InstantBackupNotificationInterval")]
        public string InstantBackupNotificationIntervalValue { get { return XmlConvert.ToString(InstantBackupNotificationInterval); } set { InstantBackupNotificationInterval = XmlConvert.ToTimeSpan(value); } }

        public int VMBufferSize { get; set; }

        public long? ExchangeBlockSize { get; set; }

        public string MemoryManagerTemporaryFolder { get; set; }

        public long MemoryManagerMaxMemoryUsage { get; set; }

        public long MemoryManagerMaxDiskUsage { get; set; }

        public string MSSQLLocalFolder { get; set; }

        /// <summary>The prepared folder the Windows image backup stand-in copies as the image folder.</summary>
        public string SystemImageSourceFolder { get; set; }

        /// <summary>The folder whose *.img raw image files the disk stand-ins read and write as the machine's disks.</summary>
        public string DiskImagesFolder { get; set; }

        /// <summary>The folder the EC2 stand-in keeps its instances, volumes, snapshots, images and this machine's instance id in.</summary>
        public string Ec2Folder { get; set; }

        /// <summary>The folder the Hyper-V host stand-in keeps its machines in: one subfolder per machine.</summary>
        public string HyperVHostFolder { get; set; }

        /// <summary>The folder the ESXi stand-ins use as the host: each subfolder a datastore, each machine a folder in it with a .vmx config and disk image files.</summary>
        public string EsxiHostFolder { get; set; }

        /// <summary>The folder the Azure stand-in keeps its uploaded disks (VHD files) and virtual machines (XML files) in.</summary>
        public string AzureFolder { get; set; }

        /// <summary>The folder the Google Compute Engine stand-in keeps its disks (raw files), snapshots and instances (XML files) in.</summary>
        public string GceFolder { get; set; }

        /// <summary>The folder the remote-restore helper VM stand-in keeps its helper VMs (one folder each: restored disks, status) in.</summary>
        public string RemoteRestoreFolder { get; set; }

        /// <summary>The folder of the SQL Server stand-in: one folder per instance, one *.mdf file per database.</summary>
        public string SqlServerFolder { get; set; }

        /// <summary>The folder of the Exchange and VSS stand-ins: the databases' files, their snapshots (.shadow) and the writer's record.</summary>
        public string ExchangeFolder { get; set; }

        /// <summary>The folder of data files the Oracle RMAN stand-in backs up and restores as the database.</summary>
        public string OracleFolder { get; set; }

        /// <summary>The folder of the cloud storage stand-in (S3, Glacier, Backblaze, storage gateway accounts): one subfolder per bucket.</summary>
        public string CloudStorageFolder { get; set; }

        public ProcessPriorityClass Priority { get; set; }

        public bool PreventSleepMode { get; set; }

        public bool DisableAutoUpdate { get; set; }

        public bool LogRequestsOnExit { get; set; }

        public int LogMaxSizeRollBackups { get; set; }

        public int LogInMemoryEventListSize { get; set; }

        public int LoggingLevel { get; set; }

        public int TestMode { get; set; }

        public int ArchiveFormat { get; set; }

        public bool UseHybridV1 { get; set; }

        public bool UseSpaceReplacementForSnowball { get; set; }

        public bool BlockLevelIgnoreBadBlocks { get; set; }

        public BaseConnection GetAccountByID(string id)
        {
            Guid guid;
            if (!Guid.TryParse(id, out guid))
            {
                return null;
            }
            return Accounts.FirstOrDefault(a => a.ID == guid);
        }

        public string GetMSSQLLocalFolder(string instanceName)
        {
            return Path.Combine(MSSQLLocalFolder ?? string.Empty, instanceName ?? string.Empty);
        }

        /// <summary>Shares ordered by path length, longest first, so the closest share of a path comes first.</summary>
        public List<NetworkCredentialsSettings> GetAllSortedNetworkShares()
        {
            return networkShares.OrderByDescending(s => (s.Path ?? string.Empty).Length).ToList();
        }

        /// <summary>The share holding the path, or null.</summary>
        public NetworkCredentialsSettings FindShare(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return GetAllSortedNetworkShares().FirstOrDefault(s => !string.IsNullOrEmpty(s.Path)
                && path.StartsWith(s.Path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase));
        }

        public void FindShareAndConnect(string path)
        {
            NetworkCredentialsSettings share = FindShare(path);
            if (share == null)
            {
                return;
            }
            share.Connect();
            lock (connectedShares)
            {
                if (!connectedShares.Contains(share))
                {
                    connectedShares.Add(share);
                }
            }
        }

        /// <summary>Disconnects the shares this run connected (Windows "net use /delete").</summary>
        public void DisconnectAllShares()
        {
            NetworkCredentialsSettings[] shares;
            lock (connectedShares)
            {
                shares = connectedShares.ToArray();
                connectedShares.Clear();
            }
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            foreach (NetworkCredentialsSettings share in shares)
            {
                var info = new ProcessStartInfo("net", string.Format("use \"{0}\" /delete /y", share.Path))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                }
            }
        }

        public void SetCurrentBandwidthLimit(BandwidthPlanSettings settings)
        {
            currentBandwidthLimit = settings;
        }

        /// <summary>From now on, bandwidth changes pushed for the plans become the current limit.</summary>
        public void EnableBandwidthWatcher()
        {
            if (bandwidthWatcherEnabled)
            {
                return;
            }
            bandwidthWatcherEnabled = true;
            BandwidthMonitor.AddBandwidthChangedHandler((sender, args) => SetCurrentBandwidthLimit(args.GetSettings()));
        }

        /// <summary>Server certificates are checked by the system; only a certificate without errors is accepted.</summary>
        public void SslCertificateSubscribe()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
