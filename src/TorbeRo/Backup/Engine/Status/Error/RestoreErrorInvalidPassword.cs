namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>A restore failed because the decryption password is wrong.</summary>
    public class RestoreErrorInvalidPassword : RestoreError
    {
        public RestoreErrorInvalidPassword()
        {
        }

        public RestoreErrorInvalidPassword(string message)
            : base(message)
        {
        }
    }
}
