using System.Globalization;
using LocalizedStrings;

namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>
    /// Texts of the run's result errors. Those the Messages resource has are taken from it; the
    /// others are read from the same resource under "ErrorMessageFactory_" plus the member name.
    /// </summary>
    public static class ErrorMessageFactory
    {
        private const string KeyPrefix = "ErrorMessageFactory_";

        public static string FilesTooLong()
        {
            return Messages.FilesTooLong();
        }

        public static string ImportFilesNotUploaded()
        {
            return Messages.ImportFilesNotUploaded();
        }

        public static string PathNotExists()
        {
            return Messages.PathNotExists();
        }

        public static string RestoreOnlyConnection()
        {
            return Messages.RestoreOnlyConnection();
        }

        public static string AccessErrorsOccurred()
        {
            return Get("AccessErrorsOccurred");
        }

        public static string GeneralProblemHead()
        {
            return Get("GeneralProblemHead");
        }

        /// <summary>Format with one argument: the error's message.</summary>
        public static string GenericErrorDetails()
        {
            return Get("GenericErrorDetails");
        }

        /// <summary>The warning for a run in which some files had to be retried.</summary>
        public static string GetMessage()
        {
            return Get("GetMessage");
        }

        public static string ImportFinishedWithError()
        {
            return Get("ImportFinishedWithError");
        }

        public static string ImportSnowballSyncError()
        {
            return Get("ImportSnowballSyncError");
        }

        public static string NotAllChunksUploaded()
        {
            return Get("NotAllChunksUploaded");
        }

        public static string OpenedFilesError()
        {
            return Get("OpenedFilesError");
        }

        public static string PathProblemHead()
        {
            return Get("PathProblemHead");
        }

        public static string RansomwareFound()
        {
            return Get("RansomwareFound");
        }

        public static string SomePathsNotExist()
        {
            return Get("SomePathsNotExist");
        }

        /// <summary>The error for a platform the product does not run on.</summary>
        public static string a()
        {
            return Get("a");
        }

        /// <summary>Format with one argument: the number of files skipped.</summary>
        public static string ExistingFilesSkipped(int count)
        {
            string format = Get("ExistingFilesSkipped");
            return format == null ? null : string.Format(CultureInfo.CurrentCulture, format, count);
        }

        private static string Get(string name)
        {
            return Messages.ResourceManager.GetString(KeyPrefix + name, Messages.Culture);
        }
    }
}
