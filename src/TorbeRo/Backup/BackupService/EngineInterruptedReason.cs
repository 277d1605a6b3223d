/*
 * Lists the reasons the backup engine can be interrupted, where None (0) means no interruption and
 * every value is numbered explicitly.
 */
using System.Reflection;


namespace TorbeRo.Backup.BackupService
{

	[Obfuscation]
	public enum EngineInterruptedReason
	{
		None                = 0,
		Manual              = 1,
		Schedule            = 2,
		FatalError          = 3,
		ImportError         = 4
		,PreActionFailed     = 5
		,ImportSnowballError = 6
	}
}
