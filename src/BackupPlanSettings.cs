/*
 * Holds a backup plan's retention and deletion options as plain fields behind get/set properties.
 * Values are not validated or linked to each other, so callers may set them in any order. The path
 * check reports every path as part of the plan.
 */
using System;

/// <summary>
/// RetentionPolicy can only be an interface here, since C# allows a single base class.
/// </summary>
public class BackupPlanSettings : SettingsBase , RetentionPolicy
{

    /// <summary>
    /// Until set, these fields keep the language defaults: false, zero, TimeSpan.Zero and null.
    /// </summary>
    private bool retentionUseDefaultSettings;
    private bool retentionDeleteLastVersion;
    private System.TimeSpan retentionDelay;
    private System.TimeSpan retentionTime;
    private int retentionNumberOfVersions;
    private bool useBackupDate;
    private string customPath;
    private bool deleteCloudVersionIfDeletedLocally;
    private bool hideDeleteFilesWarning;
    private int deleteIfDeletedLocallyAfter;
    public bool RetentionUseDefaultSettings
    {
         get {
            return retentionUseDefaultSettings;
        }
        set {
            retentionUseDefaultSettings = value;
        }
    }
    public bool RetentionDeleteLastVersion
    {
         get {
            return retentionDeleteLastVersion;
        }
        set {
            retentionDeleteLastVersion = value;
        }
    }
    public System.TimeSpan RetentionDelay
    {
         get {
            return retentionDelay;
        }
        set {
            retentionDelay = value;
        }
    }
    public System.TimeSpan RetentionTime
    {
         get {
            return retentionTime;
        }
        set {
            retentionTime = value;
        }
    }
    /// <summary>
    /// Any int is stored as given, including zero or negative values; nothing here enforces a
    /// minimum.
    /// </summary>
    public int RetentionNumberOfVersions
    {
         get {
            return retentionNumberOfVersions;
        }
        set {
            retentionNumberOfVersions = value;
        }
    }
    public bool UseBackupDate
    {
         get {
            return useBackupDate;
        }
        set {
            useBackupDate = value;
        }
    }
    /// <summary>
    /// Null or empty values are stored unchanged, and the path is not normalized.
    /// </summary>
    public string CustomPath
    {
         get {
            return customPath;
        }
        set {
            customPath = value;
        }
    }
    public bool DeleteCloudVersionIfDeletedLocally
    {
         get {
            return deleteCloudVersionIfDeletedLocally;
        }
        set {
            deleteCloudVersionIfDeletedLocally = value;
        }
    }
    public bool HideDeleteFilesWarning
    {
         get {
            return hideDeleteFilesWarning;
        }
        set {
            hideDeleteFilesWarning = value;
        }
    }
    public int DeleteIfDeletedLocallyAfter
    {
         get {
            return deleteIfDeletedLocallyAfter;
        }
        set {
            deleteIfDeletedLocallyAfter = value;
        }
    }
    /// <summary>
    /// Returns true for every input, including a null or empty path, and ignores bChooseNewPlan.
    /// </summary>
    public bool IsPathBelongsToPlan(string path,bool bChooseNewPlan=true)
    {
        return true;
    }
}
