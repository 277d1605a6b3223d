/*
 * Restores disk images into a new VMware ESXi virtual machine. OnBeforeRestore connects once to
 * name the restore disks, replace a machine of the configured name with a freshly created one
 * holding matching disks, and record its config path, disk list, API version and SSL thumbprint.
 * PrepareSourceDisk uses those recorded values to open a per-disk ESXi connection and queue an
 * upload task on the shared runner, so it depends on OnBeforeRestore having run. OnCompleted
 * optionally reconnects to power the machine on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Backup.ESXiEngine;
using TorbeRo.Backup.VM.ESXi.Config;

internal class VmwareRestoreStep : DiskImageRestore
{
    /// <summary>
    /// _esxiVersion, _allDiskInfo, _vmPath and _thumbprint are filled only by PrepareVirtualMachine
    /// and stay null until it runs.
    /// </summary>
    private Version _esxiVersion;
    private readonly RestoreToVMwareArgs _restoreToVmWareConfig;
    /// <summary>
    /// PrepareVirtualMachine renames the disks in this array, and PrepareSourceDisk later matches
    /// restore disks by those names.
    /// </summary>
    private readonly RestoreDisk[] _restoreDisks;
    private List<DiskBackupItem> _allDiskInfo;
    private string _vmPath;
    private string _thumbprint;
    protected readonly List<VmwareRestoreTask> RestoreTasks = new List<VmwareRestoreTask>();

    public VmwareRestoreStep(RestoreDiskImagePlan plan)
        : base(plan)
    {
        _restoreToVmWareConfig = plan.RestoreToVMware;
        _restoreDisks = plan.RestoreDiskConfiguration;
    }

    protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
    {
        DiskBackupItem sourceDisk;
        EsxiConnection connection;
        VmwareRestoreTask restoreTask;
        DiskUploadTask uploadTask;

        Logger.Info(LocalizedStrings.Messages.PreparingRestoreDiskName(), restoreDisk.Name);

        // Relies on the new machine's disks reporting the names given them in
        // PrepareVirtualMachine; First throws InvalidOperationException when no disk matches.
        sourceDisk = _allDiskInfo.First(d => d.GetName() == restoreDisk.Name);

        // The accessor is created again for every disk, from the API version recorded when
        // PrepareVirtualMachine connected.
        ESXiAccessorBase.CreateInstance(_esxiVersion, EngineSettings.RunTimeDirectory);

        // Each connection targets the new machine's config path and this disk's capacity, and
        // carries the thumbprint captured on the first connect.
        connection = new EsxiConnection(
            _restoreToVmWareConfig.Host,
            _restoreToVmWareConfig.Login,
            _restoreToVmWareConfig.Password,
            _restoreToVmWareConfig.Port,
            _vmPath,
            sourceDisk.GetCapacity(),
            EngineSettings.Instance.VMBufferSize,
            _thumbprint,
            CancelToken);

        restoreTask = new VmwareRestoreTask(new DiskRestoreAdapter(restoreDisk), connection, true);
        RestoreTasks.Add(restoreTask);
        uploadTask = new DiskUploadTask(restoreTask, PlanConnection, new DiskUploadHandler.ProgressHandler(SetProgressDescription));
        Runner.Add(uploadTask);
    }

    protected override void OnBeforeRestore()
    {
        PrepareVirtualMachine();
    }

    private void PrepareVirtualMachine()
    {
        // Set names to restore disks
        int index = 0;
        foreach (var restoreDisk in _restoreDisks)
        {
            // Numbering starts at 1 and follows array order, so the second disk gets the format
            // applied to 2.
            restoreDisk.Name = String.Format(LocalizedStrings.Messages.DiskNameFormat(), ++index);
        }
        Status().Description = LocalizedStrings.Messages.UploadingDisks();
        Status().SaveAlways();

        var client = new EsxiClient();
        var settings = client.CreateSettings();
        settings.SetHost(_restoreToVmWareConfig.Host);
        settings.SetLogin(_restoreToVmWareConfig.Login);
        settings.SetPassword(_restoreToVmWareConfig.Password);

        using (var session = (EsxiSession)client.Connect(settings))
        {
            // The thumbprint and the API version are read right after connecting and kept for the
            // per-disk connections.
            _thumbprint = client.GetSslThumbprint();
            _esxiVersion = session.GetClient().GetApiVersion();
            var host = session.FindHost(_restoreToVmWareConfig.RestoreToHost, CancelToken);
            // Find yields null when the datastore name does not match, and the restore then stops
            // here, before any machine of the same name is removed.
            var dataStore = host.GetDatastores().Find(d => d.GetName() == _restoreToVmWareConfig.Datastore);
            if (dataStore == null)
            {
                throw new Exception(LocalizedStrings.Messages.NoDatastoreFound + _restoreToVmWareConfig.Datastore);
            }

            // An empty GuestId falls back to the default id; an id the host does not list stops
            // the restore before any machine is removed or created.
            string guestId = String.IsNullOrEmpty(_restoreToVmWareConfig.GuestId)
                                 ? LocalizedStrings.Messages.DefaultGuestId()
                                 : _restoreToVmWareConfig.GuestId;
            var guestOs = host.GetGuestOsList().FirstOrDefault(g => g.GetId() == guestId);
            if (guestOs == null)
            {
                throw new Exception(String.Format(LocalizedStrings.Messages.GuestOsNotFound(), guestId));
            }

            // Remove all VM with same name
            var machines = new List<VirtualMachine>(host.GetVirtualMachines(CancelToken));
            var existingVm = (EsxiVirtualMachine)machines.Find(vm => vm.GetName() == _restoreToVmWareConfig.VmName);
            if (existingVm != null)
            {
                Status().Description = LocalizedStrings.Messages.RemovingExistingMachine();
                Status().SaveAlways();
                // A running machine is powered off before it is deleted.
                if (existingVm.GetPowerState() == VMPowerStates.Running)
                {
                    existingVm.PowerOff(CancelToken);
                }
                existingVm.Delete(CancelToken);
            }

            Status().Description = LocalizedStrings.Messages.CreatingMachine();
            Status().SaveAlways();
            var vmInfo = new VMConfigESXi
                             {
                                 MemoryMB = _restoreToVmWareConfig.MemoryMB,
                                 NumCPUs = _restoreToVmWareConfig.NumCPUs,
                                 GuestId = guestOs.GetId()
                             };
            vmInfo.SetVmLocation(dataStore.GetName(), _restoreToVmWareConfig.VmName);
            // One virtual disk per restore disk, carrying that disk's name and capacity, with the
            // provisioning flags taken from the shared config.
            vmInfo.AddVirtualDisks(_restoreDisks.Select(d => new VMConfigESXi.DiskConfig
                                                                  {
                                                                      Name = d.Name,
                                                                      Capacity = d.Capacity,
                                                                      ThinProvisioned = _restoreToVmWareConfig.ThinProvisioned,
                                                                      EagerlyScrub = _restoreToVmWareConfig.EagerlyScrub
                                                                  }).ToArray());
            // A network adapter of the guest OS's adapter type is added only when a network name
            // is configured.
            if (!String.IsNullOrEmpty(_restoreToVmWareConfig.Network))
            {
                vmInfo.AddNetwork(guestOs.GetNetworkAdapterType(), _restoreToVmWareConfig.Network);
            }

            Status().Description = LocalizedStrings.Messages.AddingVm();
            Status().SaveAlways();
            EsxiVirtualMachine restoreToMachine = session.CreateVirtualMachine(vmInfo, _restoreToVmWareConfig.VmName, host, dataStore, false, CancelToken);
            // This config path is what every per-disk connection in PrepareSourceDisk uses to
            // reach the new machine.
            _vmPath = restoreToMachine.GetConfigPath();

            Status().Description = LocalizedStrings.Messages.GettingExistingMachineDisks();
            Status().SaveAlways();
            // Built from the created machine's disks, so PrepareSourceDisk matches restore disks
            // against what the host actually made.
            _allDiskInfo = new List<DiskBackupItem>();
            foreach (EsxiVmDiskRef disk in restoreToMachine.GetDisks())
            {
                _allDiskInfo.Add(new DiskBackupItem(disk.GetName(), disk.GetPath(), disk.GetCapacity(), disk.GetControllerKey(), disk.GetUnitNumber()));
            }
            session.Disconnect();

            Status().Description = LocalizedStrings.Messages.ProcessingNow();
            Status().SaveAlways();
        }
    }

    protected override void OnCompleted()
    {
        // Power-on happens only when configured, by reconnecting and looking the machine up by
        // name; if no machine of that name is found, nothing starts and no error is raised.
        if (_restoreToVmWareConfig.PowerOnAfterRestore)
        {
            Status().Description = string.Format(LocalizedStrings.Messages.StartingVmName(), _restoreToVmWareConfig.VmName);
            Status().SaveAlways();
            Logger.Info(LocalizedStrings.Messages.StartingVmName(), _restoreToVmWareConfig.VmName);

            var client = new EsxiClient();
            var settings = client.CreateSettings();
            settings.SetHost(_restoreToVmWareConfig.Host);
            settings.SetLogin(_restoreToVmWareConfig.Login);
            settings.SetPassword(_restoreToVmWareConfig.Password);

            using (var session = (EsxiSession)client.Connect(settings))
            {
                var host = session.FindHost(_restoreToVmWareConfig.RestoreToHost, CancelToken);
                var machines = new List<VirtualMachine>(host.GetVirtualMachines(CancelToken));
                var vm = (EsxiVirtualMachine)machines.Find(m => m.GetName() == _restoreToVmWareConfig.VmName);
                if (vm != null)
                {
                    vm.PowerOn(host, CancelToken);
                }
                session.Disconnect();
            }

            Status().Description = LocalizedStrings.Messages.ProcessingNow();
            Status().SaveAlways();
        }
    }

    protected override void OnStarting()
    {
    }
}
