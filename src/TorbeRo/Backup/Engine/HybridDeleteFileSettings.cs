namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The retention settings of a hybrid plan's second destination; DeleteLocalSettings holds the
    /// settings that apply to the local copy.
    /// </summary>
    public class HybridDeleteFileSettings : SettingsBase
    {
        public SettingsBase DeleteLocalSettings { get; set; }
    }
}
