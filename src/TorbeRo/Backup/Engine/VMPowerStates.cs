namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Power state of a virtual machine. PoweredOn and Running are one value under the callers'
    /// two names.
    /// </summary>
    public enum VMPowerStates
    {
        PoweredOff = 0,
        PoweredOn = 1,
        Running = PoweredOn
    }
}
