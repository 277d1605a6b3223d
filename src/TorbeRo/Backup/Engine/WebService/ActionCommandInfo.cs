/*
 * Outcome of one action command: its text, error message and result.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class ActionCommandInfo
    {
        public string Command { get; set; }

        public string ErrorMessage { get; set; }

        public ActionCommandResult Result { get; set; }
    }
}
