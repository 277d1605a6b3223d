namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The plan names no usable storage account.</summary>
    public class AccountNotDefinedError : BaseError
    {
    }
}
