namespace TorbeRo.Backup.Engine.Status.Error
{
    public class BaseError
    {
    }

    public class ExpectedError
    {
    }
    public class NoBucketError
    {
    }
    public class GeneralError
    {
    }
    public class PathNotExistsError
    {
    }
    public class ImportError
    {
    }
    public class RansomwareError
    {
    }
    public class LicenseError
    {
    }
    public class DataSizeLimitError
    {
    }
    public class RestoreErrorInvalidPassword
    {
    }
    public class RestoreErrorNTFSResize
    {
    }
    public class RestoreError
    {
    }
    public class RestoreErrorExistingFilesSkipped
    {
    }
    public class AccountNotDefinedError
    {
    }
    public class InvalidSigantureError
    {
    }
    public class RestoreErrorDecryptionMismatch
    {
    }
    public class NotEnoughSpaceInTempError
    {
    }
}
