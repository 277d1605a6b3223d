/*
 * Builds and writes the backup record for one Hyper-V virtual machine run. Unlike the ESXi job,
 * the host name comes from the local HostNameProvider rather than the plan, and there is no
 * vCenter. The record also carries the snapshot configuration set through SetSnapshots.
 * SerializeToFile refreshes versions and sizes before it writes the XML temp file, which is then
 * tracked for deletion.
 */
using System;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Base.StreamImpl;

internal class HyperVBackupJob : VmBackupJob
{
    public HyperVBackupJob(BackupVirtualMachinesHyperVPlan plan, string name, ICancelable cancelable)
    {
        var backupData = new HyperVBackupData(name, SizeFormatter.NormalizeDate(DateTime.UtcNow));
        backupData.HostName = HostNameProvider.GetHostName();
        backupData.Compressed = plan.UseCompression;
        backupData.Encrypted = plan.UseEncryption;
        SetBackupData(backupData);
    }

    public override string SerializeToFile()
    {
        UpdateFileVersions();
        UpdateSizes();
        string fileName = BackupPathHelper.GetTempFileName();
        SerializeHelper<HyperVBackupData>.ToXml(fileName, (HyperVBackupData) GetBackupData(), null, false);
        new BackupMetadataFile(fileName).SetDate(GetBackupData().CreateDateUTC);
        tempFiles.Add(fileName);
        return fileName;
    }

    public void SetSnapshots(HyperVSnapshotConfig config)
    {
        if (config == null)
        {
            // A null config only logs a warning, and the null is still stored. The message names
            // the record's host, or falls back to a fixed text when no record is set.
            Logger.Warn(string.Format(LocalizedStrings.Messages.Ij(), GetBackupData() != null ? GetBackupData().HostName : LocalizedStrings.Messages.Bn()));
        }
        ((HyperVBackupData) GetBackupData()).Snapshots = config;
    }
}
