/*
 * Gives engine report, log and error texts as static properties, each fetched from the
 * EngineLocalizedStrings resources of this assembly through one shared ResourceManager. A property
 * does no caching of its own: every read goes through Get, so the result follows whatever Culture
 * holds at that moment.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Engine report and log texts, read from EngineLocalizedStrings.resx.
    /// </summary>
    public static class EngineLocalizedStrings
    {
        /// <summary>
        /// Stays null until ResourceManager is first read, then holds the one manager every later
        /// lookup reuses.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's qualified name; if no
                    // resources are found under it, lookups throw a missing-resource exception
                    // instead of returning text.
                    resourceMan = new System.Resources.ResourceManager("TorbeRo.Backup.Engine.EngineLocalizedStrings", typeof(EngineLocalizedStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null unless set; it is handed to every lookup, where null means the calling thread's
        /// current UI culture, with fallback to the neutral resources.
        /// </summary>
        public static System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            // Returns null when the key is absent from the resources, so a property whose entry is
            // missing reads as null rather than failing.
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>
        /// Every property passes its own name as the key, so renaming a property changes the entry
        /// it looks up; names must stay spelled exactly as the resource entries are.
        /// </summary>
        public static string Error_PostgreSQLBckp_BackupInProgress => Get("Error_PostgreSQLBckp_BackupInProgress");
        public static string Error_PostgreSQLBckp_BackupInProgress_Exception => Get("Error_PostgreSQLBckp_BackupInProgress_Exception");
        public static string Error_PostgreSQLBckp_DelBckpConfig => Get("Error_PostgreSQLBckp_DelBckpConfig");
        public static string Error_PostgreSQLBckp_DirectoryNotExist => Get("Error_PostgreSQLBckp_DirectoryNotExist");
        public static string Error_PostgreSQLBckp_InvaidPort => Get("Error_PostgreSQLBckp_InvaidPort");
        public static string Error_PostgreSQLBckp_InvaidServerAdress => Get("Error_PostgreSQLBckp_InvaidServerAdress");
        public static string Error_PostgreSQLBckp_LockExists => Get("Error_PostgreSQLBckp_LockExists");
        public static string Error_PostgreSQLBckp_PgBaseDirectory => Get("Error_PostgreSQLBckp_PgBaseDirectory");
        public static string Error_PostgreSQLBckp_PgBaseDirectory_Message => Get("Error_PostgreSQLBckp_PgBaseDirectory_Message");
        public static string Info_AutoBckp_Start => Get("Info_AutoBckp_Start");
        public static string Info_AutoBckp_Vlog => Get("Info_AutoBckp_Vlog");
        public static string Info_PostgreSQLBckp_DeleteFiles => Get("Info_PostgreSQLBckp_DeleteFiles");
        public static string Info_PostgreSQLBckp_End => Get("Info_PostgreSQLBckp_End");
        public static string Info_SqlBckp_Start => Get("Info_SqlBckp_Start");
        public static string PostgreSQLBckp_Error => Get("PostgreSQLBckp_Error");
        /// <summary>
        /// Report texts are fetched fresh on each access, so a report built after Culture changes
        /// comes out in the new language.
        /// </summary>
        public static string Report_BytesBackedUp => Get("Report_BytesBackedUp");
        public static string Report_BytesDiffBackedUp => Get("Report_BytesDiffBackedUp");
        public static string Report_BytesRead => Get("Report_BytesRead");
        public static string Report_BytesToBeBacked => Get("Report_BytesToBeBacked");
        public static string Report_Container => Get("Report_Container");
        public static string Report_Destination => Get("Report_Destination");
        public static string Report_Duration => Get("Report_Duration");
        public static string Report_DynamicChunkSizes => Get("Report_DynamicChunkSizes");
        public static string Report_Email => Get("Report_Email");
        public static string Report_Failed => Get("Report_Failed");
        public static string Report_FilesBackedUp => Get("Report_FilesBackedUp");
        public static string Report_FilesScanned => Get("Report_FilesScanned");
        public static string Report_FilesToBeBacked => Get("Report_FilesToBeBacked");
        public static string Report_Plan => Get("Report_Plan");
        public static string Report_PostCommand => Get("Report_PostCommand");
        public static string Report_PreCommand => Get("Report_PreCommand");
        public static string Report_Product => Get("Report_Product");
        public static string Report_ProductVersion => Get("Report_ProductVersion");
        public static string Report_SkippedFiles => Get("Report_SkippedFiles");
        public static string Report_Status => Get("Report_Status");
        public static string Report_Succeeded => Get("Report_Succeeded");
        public static string Report_UserName => Get("Report_UserName");
        public static string TordaFen_PostgreSQLBckp_NotExistDir => Get("TordaFen_PostgreSQLBckp_NotExistDir");
        public static string Verbose_PostgreSQLBckp_SkipFileWhileRestore => Get("Verbose_PostgreSQLBckp_SkipFileWhileRestore");
        /// <summary>
        /// A new text needs both a resource entry and a property named the same.
        /// </summary>
        public static string Warning_FailedNotify => Get("Warning_FailedNotify");
    }
}
