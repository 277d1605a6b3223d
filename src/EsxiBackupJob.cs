/*
 * Builds and writes the backup record for one ESXi virtual machine run. The constructor copies the
 * host, compression, encryption and vCenter settings from the plan into a VMBackupData dated with
 * the normalized current UTC time. SerializeConfig and SerializeToFile each write XML to a temp
 * file dated with the record's creation date, and add that file to tempFiles so Dispose deletes
 * it. DetectOsFamily fills the record's OS family from the datacenters' guest OS lists.
 * SerializeConfig must run before SerializeToFile, or the record is written without the config
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Backup.VM.ESXi.Config;
using TorbeRo.Base.StreamImpl;

internal class EsxiBackupJob : VmBackupJob
{
    public EsxiBackupJob(BackupVirtualMachinesESXiPlan plan, string name, ICancelable cancelable)
    {
        var backupData = new VMBackupData(name, SizeFormatter.NormalizeDate(DateTime.UtcNow));
        backupData.HostName = plan.ConnectionHost;
        backupData.Compressed = plan.UseCompression;
        backupData.Encrypted = plan.UseEncryption;
        backupData.VCenter = plan.VCenter;
        SetBackupData(backupData);
    }

    public string SerializeConfig(VmConfigSource source)
    {
        VMConfigESXi config = source.GetConfig();
        string fileName = BackupPathHelper.GetTempFileName();

        SerializeHelper<VMConfigESXi>.ToXml(fileName, config, null, false);
        new BackupMetadataFile(fileName).SetDate(GetBackupData().CreateDateUTC);
        tempFiles.Add(fileName);
        // The config XML text is kept inside the record, so the record written later by
        // SerializeToFile carries it.
        GetBackupData().VMConfig = DiskFileManager.ReadAllText(fileName);
        return fileName;
    }

    public void DetectOsFamily(VmConfigSource source, List<EsxiDatacenter> datacenters)
    {
        VMConfigESXi config = source.GetConfig();
        foreach (EsxiDatacenter datacenter in datacenters)
        {
            // Takes the family of the first guest OS whose id equals the config's GuestId.
            // Datacenters are searched in list order, and the first non-empty family wins. If
            // nothing matches, OsFamily keeps its earlier value.
            var osFamily = datacenter.GetGuestOsList().Where(guestOs => guestOs.GetId() == config.GuestId).Select(guestOs => guestOs.GetFamily()).FirstOrDefault();
            if (!string.IsNullOrEmpty(osFamily))
            {
                ((VMBackupData) GetBackupData()).OsFamily = osFamily;
                break;
            }
        }
    }

    public override string SerializeToFile()
    {
        // Versions and sizes are copied from the writers first, so the XML holds current values.
        UpdateFileVersions();
        UpdateSizes();
        string fileName = BackupPathHelper.GetTempFileName();
        SerializeHelper<VMBackupData>.ToXml(fileName, (VMBackupData) GetBackupData(), null, false);
        new BackupMetadataFile(fileName).SetDate(GetBackupData().CreateDateUTC);
        tempFiles.Add(fileName);
        return fileName;
    }
}
