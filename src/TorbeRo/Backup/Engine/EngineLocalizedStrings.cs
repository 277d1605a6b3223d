namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Engine report and log texts, read from EngineLocalizedStrings.resx.
    /// </summary>
    public static class EngineLocalizedStrings
    {
        private static System.Resources.ResourceManager resourceMan;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("TorbeRo.Backup.Engine.EngineLocalizedStrings", typeof(EngineLocalizedStrings).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        public static string Error_PostgreSQLBckp_BackupInProgress
        {
            get { return Get("Error_PostgreSQLBckp_BackupInProgress"); }
        }

        public static string Error_PostgreSQLBckp_BackupInProgress_Exception
        {
            get { return Get("Error_PostgreSQLBckp_BackupInProgress_Exception"); }
        }

        public static string Error_PostgreSQLBckp_DelBckpConfig
        {
            get { return Get("Error_PostgreSQLBckp_DelBckpConfig"); }
        }

        public static string Error_PostgreSQLBckp_DirectoryNotExist
        {
            get { return Get("Error_PostgreSQLBckp_DirectoryNotExist"); }
        }

        public static string Error_PostgreSQLBckp_InvaidPort
        {
            get { return Get("Error_PostgreSQLBckp_InvaidPort"); }
        }

        public static string Error_PostgreSQLBckp_InvaidServerAdress
        {
            get { return Get("Error_PostgreSQLBckp_InvaidServerAdress"); }
        }

        public static string Error_PostgreSQLBckp_LockExists
        {
            get { return Get("Error_PostgreSQLBckp_LockExists"); }
        }

        public static string Error_PostgreSQLBckp_PgBaseDirectory
        {
            get { return Get("Error_PostgreSQLBckp_PgBaseDirectory"); }
        }

        public static string Error_PostgreSQLBckp_PgBaseDirectory_Message
        {
            get { return Get("Error_PostgreSQLBckp_PgBaseDirectory_Message"); }
        }

        public static string Info_AutoBckp_Start
        {
            get { return Get("Info_AutoBckp_Start"); }
        }

        public static string Info_AutoBckp_Vlog
        {
            get { return Get("Info_AutoBckp_Vlog"); }
        }

        public static string Info_PostgreSQLBckp_DeleteFiles
        {
            get { return Get("Info_PostgreSQLBckp_DeleteFiles"); }
        }

        public static string Info_PostgreSQLBckp_End
        {
            get { return Get("Info_PostgreSQLBckp_End"); }
        }

        public static string Info_SqlBckp_Start
        {
            get { return Get("Info_SqlBckp_Start"); }
        }

        public static string PostgreSQLBckp_Error
        {
            get { return Get("PostgreSQLBckp_Error"); }
        }

        public static string Report_BytesBackedUp
        {
            get { return Get("Report_BytesBackedUp"); }
        }

        public static string Report_BytesDiffBackedUp
        {
            get { return Get("Report_BytesDiffBackedUp"); }
        }

        public static string Report_BytesRead
        {
            get { return Get("Report_BytesRead"); }
        }

        public static string Report_BytesToBeBacked
        {
            get { return Get("Report_BytesToBeBacked"); }
        }

        public static string Report_Container
        {
            get { return Get("Report_Container"); }
        }

        public static string Report_Destination
        {
            get { return Get("Report_Destination"); }
        }

        public static string Report_Duration
        {
            get { return Get("Report_Duration"); }
        }

        public static string Report_DynamicChunkSizes
        {
            get { return Get("Report_DynamicChunkSizes"); }
        }

        public static string Report_Email
        {
            get { return Get("Report_Email"); }
        }

        public static string Report_Failed
        {
            get { return Get("Report_Failed"); }
        }

        public static string Report_FilesBackedUp
        {
            get { return Get("Report_FilesBackedUp"); }
        }

        public static string Report_FilesScanned
        {
            get { return Get("Report_FilesScanned"); }
        }

        public static string Report_FilesToBeBacked
        {
            get { return Get("Report_FilesToBeBacked"); }
        }

        public static string Report_Plan
        {
            get { return Get("Report_Plan"); }
        }

        public static string Report_PostCommand
        {
            get { return Get("Report_PostCommand"); }
        }

        public static string Report_PreCommand
        {
            get { return Get("Report_PreCommand"); }
        }

        public static string Report_Product
        {
            get { return Get("Report_Product"); }
        }

        public static string Report_ProductVersion
        {
            get { return Get("Report_ProductVersion"); }
        }

        public static string Report_SkippedFiles
        {
            get { return Get("Report_SkippedFiles"); }
        }

        public static string Report_Status
        {
            get { return Get("Report_Status"); }
        }

        public static string Report_Succeeded
        {
            get { return Get("Report_Succeeded"); }
        }

        public static string Report_UserName
        {
            get { return Get("Report_UserName"); }
        }

        public static string TordaFen_PostgreSQLBckp_NotExistDir
        {
            get { return Get("TordaFen_PostgreSQLBckp_NotExistDir"); }
        }

        public static string Verbose_PostgreSQLBckp_SkipFileWhileRestore
        {
            get { return Get("Verbose_PostgreSQLBckp_SkipFileWhileRestore"); }
        }

        public static string Warning_FailedNotify
        {
            get { return Get("Warning_FailedNotify"); }
        }
    }
}
