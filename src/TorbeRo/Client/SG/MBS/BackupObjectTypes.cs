namespace TorbeRo.Client.SG.MBS
{
    public class BackupObjectTypes
    {
    }
}
