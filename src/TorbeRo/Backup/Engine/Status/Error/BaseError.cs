using System.Xml.Serialization;

namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>
    /// The error a run ends with, kept in its PlanStatus. The subclasses tell its kind; the
    /// XmlInclude list lets XmlSerializer write and read them as PlanStatus.Error.
    /// </summary>
    [XmlInclude(typeof(AccountNotDefinedError))]
    [XmlInclude(typeof(DataSizeLimitError))]
    [XmlInclude(typeof(ExpectedError))]
    [XmlInclude(typeof(GeneralError))]
    [XmlInclude(typeof(ImportError))]
    [XmlInclude(typeof(InvalidSigantureError))]
    [XmlInclude(typeof(LicenseError))]
    [XmlInclude(typeof(NoBucketError))]
    [XmlInclude(typeof(NotEnoughSpaceInTempError))]
    [XmlInclude(typeof(PathNotExistsError))]
    [XmlInclude(typeof(RestoreError))]
    [XmlInclude(typeof(RestoreErrorExistingFilesSkipped))]
    [XmlInclude(typeof(RestoreErrorInvalidPassword))]
    public class BaseError
    {
        public BaseError()
        {
        }

        public BaseError(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public override string ToString()
        {
            return Message ?? string.Empty;
        }
    }
}
