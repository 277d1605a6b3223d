/*
 * General engine options; UseBackupOperator is false until set.
 */
namespace TorbeRo.Backup.Engine
{
    public class GeneralOptions
    {
        public bool UseBackupOperator { get; set; }
    }
}
