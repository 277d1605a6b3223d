namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>The temporary folder had not enough free space.</summary>
    public class NotEnoughSpaceInTempError : BaseError
    {
        public NotEnoughSpaceInTempError()
        {
        }

        public NotEnoughSpaceInTempError(string message)
            : base(message)
        {
        }
    }
}
