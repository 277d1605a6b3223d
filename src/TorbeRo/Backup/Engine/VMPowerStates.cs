namespace TorbeRo.Backup.Engine
{
    public enum VMPowerStates
    {
        PoweredOn,
        Running
    }
}
